/*
 * Data object that records the executing assembly's version string, set when an instance is
 * constructed.
 */
using System;
using System.Reflection;

namespace Markers.Persistency
{
    public class MarkersVersion : DataObject
    {
        [SerializationTarget]
        public string VersionString { get; set; }

        public MarkersVersion()
        {
            VersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
