// Stands in for the assembly attributes of the docking library Divelements.SandDock: the XAML namespace
// URI that maps to Divelements.SandDock, and the theme dictionary (Themes/Generic.xaml) of WindowGroup.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.divelements.co.uk/wpf/sanddock", "Divelements.SandDock")]
