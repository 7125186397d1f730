// Stands in for the assembly attributes of WPFToolkit.Extended (Xceed.Wpf.Toolkit): the XAML namespace URI
// that maps to Xceed.Wpf.Toolkit, and the theme dictionary (Themes/Generic.xaml) of its controls.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
