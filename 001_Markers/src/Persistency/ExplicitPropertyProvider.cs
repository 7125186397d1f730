using System;
using System.Reflection;

using Polenter.Serialization.Advanced;

namespace Markers.Persistency
{
    /// <summary>
    /// Writes and reads only the properties marked [SerializationTarget], on every type of the graph.
    /// </summary>
    public class ExplicitPropertyProvider : PropertyProvider
    {
        protected override bool IgnoreProperty(Type type, PropertyInfo property)
        {
            return !Attribute.IsDefined(property, typeof(SerializationTargetAttribute), true);
        }
    }
}
