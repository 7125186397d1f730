/*
 * About window whose text properties take each value from the executing assembly's metadata and,
 * when that yields an empty string, from an XML document supplied by an XmlDataProvider resource
 * named aboutProvider. CalculatePropertyValue reads a named property of the first matching
 * assembly attribute by reflection and falls back to GetLogicalResourceString, which runs an XPath
 * query against the lazily loaded ResourceXmlDocument. The hyperlink handler opens a clicked link
 * in an external process.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Xml;

namespace Markers.View.Windows
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Cache for the resource XML; stays null while the aboutProvider resource cannot be found,
        /// so the lookup is retried on each access.
        /// </summary>
        private XmlDocument xmlDoc;
        private const string propertyNameTitle = "Title";
        private const string propertyNameDescription = "Description";
        private const string propertyNameProduct = "Product";
        private const string propertyNameCopyright = "Copyright";
        private const string propertyNameCompany = "Company";

        /// <summary>
        /// XPath queries into the resource XML; each selects an element except xPathLinkUri, which
        /// selects the Uri attribute of Link.
        /// </summary>
        private const string xPathRoot = "ApplicationInfo/";
        private const string xPathTitle = "ApplicationInfo/Title";
        private const string xPathVersion = "ApplicationInfo/Version";
        private const string xPathDescription = "ApplicationInfo/Description";
        private const string xPathProduct = "ApplicationInfo/Product";
        private const string xPathCopyright = "ApplicationInfo/Copyright";
        private const string xPathCompany = "ApplicationInfo/Company";
        private const string xPathLink = "ApplicationInfo/Link";
        private const string xPathLinkUri = "ApplicationInfo/Link/@Uri";

        protected About()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Requires a non-null parent, since its Icon is read; the window becomes owned by parent
        /// and shows the same icon.
        /// </summary>
        public About(Window parent)
            : this()
        {
            Owner = parent;
            Icon = parent.Icon;
        }

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri != null && !String.IsNullOrEmpty(e.Uri.OriginalString))
            {
                // The link target is handed to the operating system through Process.Start, and
                // marking the event handled stops it from being processed further.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
        }

        #region Version information properties

        public string ProductTitle
        {
            get
            {
                string result = CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);
                if (String.IsNullOrEmpty(result))
                {
                    // With no title from the attribute or the XML, the assembly file name without
                    // extension is used, e.g. a code base ending in App.exe gives App.
                    result = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return result;
            }
        }

        public string Version
        {
            get
            {
                string version = string.Empty;

                // The assembly name's version is preferred and the XML Version element is read
                // only when it is null; Version.ToString gives all four parts, e.g. 1.2.0.0.
                Version fileVersion = Assembly.GetExecutingAssembly().GetName().Version;

                if (fileVersion != null)
                {
                    version = fileVersion.ToString();
                }
                else
                {
                    version = GetLogicalResourceString(xPathVersion);
                }

                return version;
            }
        }

        public string Description
        {
            get
            {
                string result = CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
                return result;
            }
        }

        public string Product
        {
            get
            {
                string result = CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
                return result;
            }
        }

        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }

        public string Company
        {
            get
            {
                return CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }

        public string LinkText
        {
            get { return GetLogicalResourceString(xPathLink); }
        }

        public string LinkUri
        {
            get { return GetLogicalResourceString(xPathLinkUri); }
        }

        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            string result = String.Empty;

            // Inherited attributes are not searched; only the first attribute of type T is used,
            // and a missing property of that name leaves the result empty.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                T titleAttribute = (T)attributes[0];
                PropertyInfo pi = titleAttribute.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

                if (pi != null)
                {
                    result = pi.GetValue(attributes[0], null) as string;
                }
            }

            // An empty value, whether from no attribute, no such property or an attribute set to
            // an empty string, is replaced by the XML lookup.
            if (result == String.Empty)
            {
                result = GetLogicalResourceString(xpathQuery);
            }

            return result;
        }

        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                if (xmlDoc == null)
                {
                    XmlDataProvider ds = TryFindResource("aboutProvider") as XmlDataProvider;
                    if (ds != null) xmlDoc = ds.Document;
                }
                return xmlDoc;
            }
        }

        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            string result = String.Empty;
            XmlDocument xmlDocument = ResourceXmlDocument;
            if (xmlDocument != null)
            {
                XmlNode xmlNode = xmlDocument.SelectSingleNode(xpathQuery);
                if (xmlNode != null)
                {
                    // Attribute nodes give their value and element nodes their text content, so
                    // xPathLinkUri yields the address while xPathLink yields the link text.
                    if (xmlNode is XmlAttribute)
                    {
                        result = xmlNode.Value;
                    }
                    else
                    {
                        result = xmlNode.InnerText;
                    }
                }
            }
            return result;
        }
        #endregion

    }
}
