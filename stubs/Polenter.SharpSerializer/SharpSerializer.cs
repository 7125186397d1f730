// Stands in for SharpSerializer: writes an object graph (a tree: simple values, objects, lists, arrays,
// dictionaries, null) as XML and reads it back. Elements: Simple (value attribute last), Null, Complex
// (one child per property), Collection, Array and Dictionary (Item elements of key and value); "name"
// names the property, "type" is written where the value's type differs from the declared one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Polenter.Serialization.Advanced;

namespace Polenter.Serialization
{
    public class SharpSerializer
    {
        readonly SharpSerializerXmlSettings settings;

        public SharpSerializer(SharpSerializerXmlSettings settings)
        {
            this.settings = settings;
            PropertyProvider = new PropertyProvider();
        }

        public PropertyProvider PropertyProvider { get; set; }

        public void Serialize(object data, string path)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                Serialize(data, stream);
        }

        public void Serialize(object data, Stream stream)
        {
            var xml = new XDocument(Write("Root", data, typeof(object)));
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = settings.Encoding, Indent = true, CloseOutput = false }))
                xml.Save(writer);
        }

        public object Deserialize(Stream stream)
        {
            return Read(XDocument.Load(stream).Root, typeof(object));
        }

        XElement Write(string name, object value, Type declared)
        {
            var element = new XElement("Null");
            if (name != null)
                element.Add(new XAttribute("name", name));
            if (value == null)
                return element;

            Type type = value.GetType();
            if (type != (Nullable.GetUnderlyingType(declared) ?? declared))
                element.Add(new XAttribute("type", TypeName(type)));

            if (IsSimple(type))
            {
                element.Name = "Simple";
                element.Add(new XAttribute("value", Format(value)));
            }
            else if (value is IDictionary)
            {
                element.Name = "Dictionary";
                Type[] args = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
                foreach (DictionaryEntry entry in (IDictionary)value)
                    element.Add(new XElement("Item", Write(null, entry.Key, args[0]), Write(null, entry.Value, args[1])));
            }
            else if (value is Array || value is IList)
            {
                // Arrays of any rank go into one flat Array element and are read back through
                // Array.CreateInstance as one-dimensional, whereas SharpSerializer writes
                // SingleArray or MultiArray elements and keeps the dimensions of a
                // multidimensional array.
                element.Name = value is Array ? "Array" : "Collection";
                Type item = ItemType(type);
                foreach (object entry in (IEnumerable)value)
                    element.Add(Write(null, entry, item));
            }
            else
            {
                element.Name = "Complex";
                foreach (PropertyInfo property in PropertyProvider.GetProperties(type))
                    element.Add(Write(property.Name, property.GetValue(value, null), property.PropertyType));
            }
            return element;
        }

        object Read(XElement element, Type declared)
        {
            XAttribute typeName = element.Attribute("type");
            Type type = typeName != null ? ResolveType(typeName.Value) : declared;

            switch (element.Name.LocalName)
            {
                case "Null":
                    return null;
                case "Simple":
                    return Parse(element.Attribute("value").Value, Nullable.GetUnderlyingType(type) ?? type);
                case "Dictionary":
                    var dictionary = (IDictionary)Activator.CreateInstance(type);
                    Type[] args = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
                    foreach (XElement item in element.Elements())
                    {
                        var pair = item.Elements().ToList();
                        dictionary.Add(Read(pair[0], args[0]), Read(pair[1], args[1]));
                    }
                    return dictionary;
                case "Array":
                    var items = element.Elements().Select(e => Read(e, type.GetElementType())).ToList();
                    Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                case "Collection":
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (XElement item in element.Elements())
                        list.Add(Read(item, ItemType(type)));
                    return list;
                case "Complex":
                    object result = Activator.CreateInstance(type);
                    var properties = PropertyProvider.GetProperties(type).ToDictionary(p => p.Name);
                    foreach (XElement child in element.Elements())
                    {
                        PropertyInfo property;
                        // A property that the type no longer has is skipped.
                        if (properties.TryGetValue((string)child.Attribute("name") ?? "", out property))
                            property.SetValue(result, Read(child, property.PropertyType), null);
                    }
                    return result;
                default:
                    throw new XmlException("Unknown element " + element.Name);
            }
        }

        static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        static string Format(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static object Parse(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static Type ItemType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            Type[] args = GenericArguments(type, typeof(IList<>));
            return args != null ? args[0] : typeof(object);
        }

        /// <summary>The type arguments with which the type implements the open generic interface, or null.</summary>
        static Type[] GenericArguments(Type type, Type openInterface)
        {
            Type found = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == openInterface);
            return found != null ? found.GetGenericArguments() : null;
        }

        /// <summary>The assembly-qualified name without version, culture and key, so a newer build reads it.</summary>
        static string TypeName(Type type)
        {
            // The version, culture and public key token are always stripped in this stub, whereas
            // SharpSerializer keeps each of them unless its settings'
            // IncludeAssemblyVersionInTypeName, IncludeCultureInTypeName or
            // IncludePublicKeyTokenInTypeName is turned off.
            return Regex.Replace(type.AssemblyQualifiedName, @", (Version|Culture|PublicKeyToken)=[^,\]]+", String.Empty);
        }

        static Type ResolveType(string name)
        {
            return Type.GetType(name, an => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == an.Name) ?? Assembly.Load(an), null, true);
        }
    }
}
