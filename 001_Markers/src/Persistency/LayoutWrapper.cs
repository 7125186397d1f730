/*
 * Holds window layouts as XML strings keyed by Guid and persists them in its own XML format.
 * CustomSerialize wraps each layout's parsed XML in an entry element tagged with its Guid under
 * one view root, and CustomDeserialize reverses this by writing each entry's first child back to a
 * string. IsLayoutIdentical compares two layout sets after normalizing case, line breaks,
 * whitespace around tags and negative lastFocused attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Resources;
using Markers.Model;
using Markers.Base.Extensions;
using Markers.ViewModel;

namespace Markers.Persistency
{
    public class LayoutWrapper : DataObject
    {
        protected Dictionary<Guid, string> layouts = new Dictionary<Guid, string>();

        public LayoutWrapper()
            : base()
        {
        }

        /// <summary>
        /// The dictionary is kept by reference, so later changes through this wrapper also change
        /// the caller's dictionary.
        /// </summary>
        public LayoutWrapper(Dictionary<Guid, string> dict)
        {
            this.layouts = dict;
        }

        /// <summary>
        /// Inserts a new id or replaces the content of an existing one.
        /// </summary>
        internal void AddLayout(Guid id, string content)
        {
            if (layouts.ContainsKey(id))
            {
                layouts[id] = content;
                return;
            }
            layouts.Add(id, content);
        }

        internal void RemoveLayout(Guid id)
        {
            layouts.Remove(id);
        }

        internal void ResetLayouts()
        {
            layouts.Clear();
        }

        /// <summary>
        /// Copies data into a temporary dictionary first, so passing this wrapper's own Layouts
        /// still works when overwrite clears it. Without overwrite the entries are merged and
        /// incoming content wins on a duplicate id. Null or empty data always leaves an empty,
        /// newly created dictionary.
        /// </summary>
        internal void CopyLayout(Dictionary<Guid, string> data, bool overwrite = true)
        {
            if (data != null && data.Count > 0)
            {
                Dictionary<Guid, string> copyer = new Dictionary<Guid, string>();
                foreach (var item in data)
                {
                    copyer.Add(item.Key, item.Value);
                }

                if (overwrite)
                {
                    this.ResetLayouts();
                }

                foreach (var item in copyer)
                {
                    this.AddLayout(item.Key, item.Value);
                }
            }
            else
            {
                // reset
                this.layouts = new Dictionary<Guid, string>();
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        internal Dictionary<Guid, string> Layouts
        {
            get { return layouts; }
            set { layouts = value; }
        }

        /// <summary>
        /// False when either side is null or the counts differ. Otherwise every id here must exist
        /// in other with equal normalized content; with equal counts this also proves the two key
        /// sets match.
        /// </summary>
        public bool IsLayoutIdentical(Dictionary<Guid,string> other)
        {
            if ((other == null) || (this.Layouts == null))
            {
                return false;
            }

            if (this.Layouts.Count != other.Count)
            {
                return false;
            }

            foreach (KeyValuePair<Guid, string> kvpThis in this.Layouts)
            {
                string otherRaw;
                if (!other.TryGetValue(kvpThis.Key, out otherRaw))
                {
                    return false;
                }
                var otherContent = UniformizeLayout(otherRaw);
                var thisContent = UniformizeLayout(kvpThis.Value);
                if (otherContent != thisContent)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The replacements run in order, so a run of up to three spaces next to a tag disappears.
        /// "   &lt;" becomes "  &lt;" after the first Replace and "&lt;" after the second, while
        /// four spaces leave " &lt;".
        /// </summary>
        string UniformizeLayout(string input)
        {
            string ret = input.ToLowerInvariant();

            ret = ret.Replace("\n", String.Empty);
            ret = ret.Replace("\r", String.Empty);
            ret = ret.Replace(" <", "<");
            ret = ret.Replace("  <", "<");
            ret = ret.Replace("   <", "<");
            ret = ret.Replace("> ", ">");
            ret = ret.Replace(">  ", ">");
            ret = ret.Replace(">   ", ">");
            ret = ret.Trim();

            List<string> ts_attributes = new List<string>();

            // Lowercased because the text was already lowercased above.
            string pattern = "lastFocused".ToLowerInvariant();
            int patternLength = pattern.Length;
            string space = " ";

            var indexCollection = ret.IndexOfAll(pattern);
            foreach (int i in indexCollection)
            {
                // Expects a space after the attribute; if none follows, the match runs to the end
                // of the text.
                int lim = ret.IndexOf(space, i + patternLength + 1);
                if (lim < 0) lim = ret.Length;
                // The match runs from the attribute name up to the next space or to the end of the
                // text.
                string matched = ret.Substring(i, lim - i);
                string[] parts = matched.Split('=');
                if (parts.Length > 1)
                {
                    string quotedValue = parts[1];
                    long lastFocused;
                    // Strips the surrounding quotes before parsing. For lastfocused="-1" the value
                    // is -1, so the whole attribute is collected. Unparsable text gives 0 and is
                    // kept; an attribute followed directly by '/>' keeps those characters in its
                    // value, fails to parse and is kept too.
                    long.TryParse(quotedValue.Substring(1, quotedValue.Length - 2), out lastFocused);
                    if (lastFocused < 0)
                    {
                        ts_attributes.Add(matched);
                    }
                }
            }

            foreach (var attrib in ts_attributes)
            {
                // Removes every occurrence of each collected attribute text, so layouts that
                // differ only in negative lastFocused values compare equal.
                ret = ret.Replace(attrib, string.Empty);
            }

            return ret;
        }

        #region FromXml & ToXml
        /// <summary>
        /// Always true, so CloudDataStorage reads this object through CustomDeserialize under its
        /// own key.
        /// </summary>
        public override bool UseCustomSerializer { get { return true; } }

        public override XDocument CustomSerialize()
        {
            string guidTag = CloudTokens.GuidAttributeEntry;
            string xmlPackageTag = CloudTokens.LayoutEntry;
            XElement layoutsRoot = new XElement(CloudTokens.ViewEntry);

            foreach (KeyValuePair<Guid, string> window in layouts)
            {
                XAttribute guid = new XAttribute(guidTag, window.Key);
                // Parsing puts the layout into the document as XML rather than escaped text; a
                // layout that is not one well-formed element makes XElement.Parse throw.
                XElement package = new XElement(xmlPackageTag, XElement.Parse(window.Value));
                package.Add(guid);
                layoutsRoot.Add(package);
            }

            return new XDocument(layoutsRoot);
        }

        public override DataStorageActionState CustomDeserialize(string content)
        {
            string guidTag = CloudTokens.GuidAttributeEntry;
            // Existing layouts are dropped before the content is parsed, so a parse failure leaves
            // the wrapper empty.
            ResetLayouts();

            var layoutStrings = XDocument.Parse(content).Root.Descendants(CloudTokens.LayoutEntry);

            XmlWriterSettings settings = new XmlWriterSettings();
            // With the declaration not omitted, each stored layout string starts with an XML
            // declaration, written on a single line without indentation.
            settings.OmitXmlDeclaration = false;
            settings.Encoding = Encoding.Unicode;
            settings.Indent = false;
            settings.NewLineHandling = NewLineHandling.Replace;

            foreach (XElement xmlPackage in layoutStrings)
            {
                // A missing or malformed Guid attribute throws and ends the load partway.
                Guid id = Guid.Parse(xmlPackage.Attribute(guidTag).Value);
                StringBuilder package = new StringBuilder();
                using (XmlWriter wr = XmlWriter.Create(package, settings))
                {
                    // Only the first child node of each entry is kept as the layout text.
                    xmlPackage.FirstNode.WriteTo(wr);
                }
                AddLayout(id, package.ToString());
            }

            return new DataStorageActionState("", null);
        }

        #endregion
    }
}
