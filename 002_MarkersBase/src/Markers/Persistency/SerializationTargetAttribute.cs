using System;

namespace Markers.Persistency
{
    /// <summary>
    /// Marks a property that the explicit property provider writes when a tree of adapters is saved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class SerializationTargetAttribute : Attribute
    {
    }
}
