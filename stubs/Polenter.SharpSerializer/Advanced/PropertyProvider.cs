// Stands in for SharpSerializer's PropertyProvider: which properties of a type are written and read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Polenter.Serialization.Advanced
{
    public class PropertyProvider
    {
        /// <summary>
        /// The public instance properties with a public getter and setter and no index, less those that
        /// IgnoreProperty leaves out; a property hidden by a derived one counts once.
        /// </summary>
        public virtual IList<PropertyInfo> GetProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).Select(g => g.First())
                .Where(p => !IgnoreProperty(type, p)).ToList();
        }

        /// <summary>True leaves the property out of the graph.</summary>
        protected virtual bool IgnoreProperty(Type type, PropertyInfo property)
        {
            return false;
        }
    }
}
