using System.Collections.Generic;

namespace Markers.Persistency
{
    /// <summary>
    /// Receives the outcome of an asynchronous backup, per key.
    /// </summary>
    public delegate void DataStorageBackupCallback(Dictionary<string, IDataStorageActionState> result);

    /// <summary>
    /// Receives the object of an asynchronous restore and the outcome per key.
    /// </summary>
    public delegate void DataStorageRestoreCallback<T>(AsyncRestoreResult<T> result);

    /// <summary>
    /// A storage that saves and restores in the background and reports through the callbacks.
    /// </summary>
    public interface IAsyncDataStorage<T> where T : IDataObject, new()
    {
        void AsyncBackup(Dictionary<string, IDataObject> dataCollection, DataStorageBackupCallback callback);
        void AsyncRestore(string token, DataStorageRestoreCallback<T> callback);
    }

    public class AsyncRestoreResult<T>
    {
        private Dictionary<string, IDataStorageActionState> errorState = new Dictionary<string, IDataStorageActionState>();

        /// <summary>
        /// The outcome per key; empty, never null, when nothing was reported.
        /// </summary>
        public Dictionary<string, IDataStorageActionState> ErrorState
        {
            get { return errorState; }
            set { errorState = value ?? new Dictionary<string, IDataStorageActionState>(); }
        }

        public T DataObject { get; set; }
    }
}
