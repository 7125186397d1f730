using System;
using System.IO;
using System.Xml.Linq;

using Markers.View.Charting.Resources;

namespace Markers.Persistency
{
    /// <summary>
    /// Base of the saved objects. Without a custom serializer the storage's serializer writes it, so the
    /// custom methods are invalid here; a derived class that sets UseCustomSerializer overrides them.
    /// </summary>
    public class DataObject : IDataObject
    {
        public PersistencyState State { get; set; }

        public virtual bool UseCustomSerializer { get { return false; } }

        public virtual XDocument CustomSerialize()
        {
            throw new InvalidOperationException(PersistencyStrings.InvalidOperationError);
        }

        public virtual DataStorageActionState CustomDeserialize(string content)
        {
            throw new InvalidOperationException(PersistencyStrings.InvalidOperationError);
        }

        /// <summary>
        /// Reads the file and hands its text to CustomDeserialize.
        /// </summary>
        public virtual DataStorageActionState CustomDeserializeFromPath(string path)
        {
            return CustomDeserialize(File.ReadAllText(path));
        }
    }
}
