using System;
using System.Collections.Generic;
using System.IO;

using Polenter.Serialization;

using Markers.View.Charting.Resources;

namespace Markers.Persistency
{
    /// <summary>
    /// Saves objects to files and reads them back; the token of each object is its file path.
    /// </summary>
    public class FileDataStorage<T> : DataStorage<T> where T : IDataObject, new()
    {
        /// <summary>
        /// Writes each object to its path; one failure does not stop the others.
        /// </summary>
        public Dictionary<string, IDataStorageActionState> Backup(Dictionary<string, IDataObject> dataCollection)
        {
            var result = new Dictionary<string, IDataStorageActionState>();
            foreach (KeyValuePair<string, IDataObject> pair in dataCollection)
            {
                try
                {
                    Serialize(pair.Key, pair.Value);
                    result.Add(pair.Key, new DataStorageActionState(String.Empty, null));
                }
                catch (Exception e)
                {
                    result.Add(pair.Key, new DataStorageActionState(PersistencyStrings.DataStorageDataObjectError, e));
                }
            }
            return result;
        }

        /// <summary>
        /// Always gives an object: the restored one, or a new one when the file is missing or
        /// unreadable, in which case the state carries the error.
        /// </summary>
        public IDataStorageActionState Restore(string path, out T dataObject)
        {
            dataObject = new T();
            try
            {
                if (dataObject.UseCustomSerializer)
                {
                    var state = dataObject.CustomDeserializeFromPath(path);
                    if (state.ErrorOccured)
                        return state;
                }
                else
                {
                    Deserialize(path, ref dataObject);
                }
                dataObject.State = PersistencyState.SavedFromCurrentVersion;
                return new DataStorageActionState(String.Empty, null);
            }
            catch (Exception e)
            {
                return new DataStorageActionState(String.Format(PersistencyStrings.DataStorageDeserializationError, path, e.Message), e);
            }
        }

        protected override void Serialize(string token, IDataObject dataObject)
        {
            if (dataObject.UseCustomSerializer)
            {
                using (var writer = new StreamWriter(token, false, settings.Encoding))
                {
                    dataObject.CustomSerialize().Save(writer);
                }
            }
            else
            {
                var serializer = new SharpSerializer(settings);
                serializer.PropertyProvider = PropertyProvider;
                serializer.Serialize(dataObject, token);
            }
        }

        protected override void Deserialize(string token, ref T dataObject)
        {
            using (var stream = File.OpenRead(token))
            {
                var serializer = new SharpSerializer(settings);
                serializer.PropertyProvider = PropertyProvider;
                dataObject = (T)serializer.Deserialize(stream);
            }
        }
    }
}
