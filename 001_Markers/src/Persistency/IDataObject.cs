using System.Xml.Linq;

namespace Markers.Persistency
{
    /// <summary>
    /// An object that a data storage saves and restores: by the storage's serializer, or by its own
    /// custom serializer when UseCustomSerializer is set.
    /// </summary>
    public interface IDataObject
    {
        PersistencyState State { get; set; }
        bool UseCustomSerializer { get; }
        XDocument CustomSerialize();
        DataStorageActionState CustomDeserialize(string content);
        DataStorageActionState CustomDeserializeFromPath(string path);
    }
}
