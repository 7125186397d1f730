using Polenter.Serialization;
using Polenter.Serialization.Advanced;

namespace Markers.Persistency
{
    /// <summary>
    /// Base of the storages: the serializer settings and the choice of properties that its
    /// serializer writes and reads (by default every public read-write property).
    /// </summary>
    public abstract class DataStorage<T> where T : IDataObject, new()
    {
        protected SharpSerializerXmlSettings settings = new SharpSerializerXmlSettings();
        private PropertyProvider propertyProvider = new PropertyProvider();

        public virtual PropertyProvider PropertyProvider
        {
            get { return propertyProvider; }
            set { propertyProvider = value; }
        }

        protected abstract void Serialize(string token, IDataObject dataObject);
        protected abstract void Deserialize(string token, ref T dataObject);
    }
}
