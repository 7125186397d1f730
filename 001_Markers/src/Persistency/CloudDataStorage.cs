/*
 * Persists data objects to the cloud through CommunicationManager and keeps a local file copy as a
 * fallback. A backup first writes every entry to a local file through FileDataStorage, reads the
 * files back, compresses them and sends them to the cloud; each key the cloud reports as saved has
 * its local file deleted. A restore prefers a leftover local copy; otherwise it requests the cloud
 * data, decompresses each entry and deserializes it with either the object's custom serializer or
 * as separate version, view model and view entries. Results reach the caller through the callbacks
 * stored by the Async calls, and the shared dictionaries are cleared at the start of each call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using System.Linq;

using Polenter.Serialization;
using Polenter.Serialization.Advanced;

using Markers.Communication;
using Markers.Model;
using Markers.View.Charting.Resources;
using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Resources;
using Markers.Model.Infrastructure;

namespace Markers.Persistency
{
    /// <summary>
    /// A loading/serialization folyamatokat 
    /// a megadott resource DataStorage felé továbbítja
    /// </summary>
    public class CloudDataStorage<T> : DataStorage<T>, IAsyncDataStorage<T> where T : IDataObject, new()
    {
        /// <summary>
        /// Per-path results of the last local file backup, replaced by whatever
        /// FileDataStorage.Backup returns.
        /// </summary>
        protected Dictionary<string, IDataStorageActionState> secondaryActionResult = new Dictionary<string, IDataStorageActionState>();
        /// <summary>
        /// Per-key results of the current cloud operation or deserialization. This same instance is
        /// handed to the callbacks, so a caller that keeps it sees it cleared by the next
        /// operation.
        /// </summary>
        protected Dictionary<string, IDataStorageActionState> primaryActionResult = new Dictionary<string, IDataStorageActionState>();
        #region Local data storage fields
        /// <summary>
        /// Writes and reads the local copies; its PropertyProvider is kept equal to this storage's
        /// own provider through the overridden property.
        /// </summary>
        protected FileDataStorage<T> secondaryStorage = new FileDataStorage<T>();
        /// <summary>
        /// Directory under local application data that holds the local copies. Methods whose
        /// parameter is also named token reach this field as this.token.
        /// </summary>
        protected string token = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PersistencyStrings.FileStorageDir);
        #endregion

        /// <summary>
        /// Kept across calls: an Async call with a null callback keeps the previously stored one.
        /// </summary>
        protected DataStorageBackupCallback backupCallback;
        protected DataStorageRestoreCallback<T> restoreCallback;
        /// <summary>
        /// Raw text per key. During a backup it holds the compressed text sent to the cloud; during
        /// a restore it holds the decompressed XML that Deserialize reads.
        /// </summary>
        protected Dictionary<string, string> serializableRawObjects = new Dictionary<string, string>();

        protected bool isLocalCopyAvailable = false;        

        public CloudDataStorage()
        {
            // Assigned through the override, so secondaryStorage receives the same provider.
            PropertyProvider = new ExplicitPropertyProvider();
        }

        //[0] local storage

        private void SecondaryStorageBackup(Dictionary<string, IDataObject> dataCollection)
        {
            secondaryActionResult.Clear();
            // Maps each local file path to its object; the path is the storage directory joined
            // with LocalCopyStorageToken formatted with the key.
            Dictionary<string, IDataObject> files = new Dictionary<string, IDataObject>();
            string fileToken = PersistencyStrings.LocalCopyStorageToken;
            foreach (KeyValuePair<string, IDataObject> outerpair in dataCollection)
            {
                files.Add(Path.Combine(token, String.Format(fileToken, outerpair.Key)), outerpair.Value);
            }

            // The loop below reads back the files written here, so it depends on every path
            // existing after Backup returns; a missing file makes ReadAllText throw.
            secondaryActionResult = secondaryStorage.Backup(files);

            foreach (var backupFile in dataCollection)
            {
                // The file text is read with the same encoding the restore later uses to turn the
                // entry into bytes.
                var rawData = File.ReadAllText(Path.Combine(token, String.Format(fileToken, backupFile.Key)), settings.Encoding);
                rawData = StringCompressor.CompressString(rawData);
                // Dictionary.Add throws on a duplicate key; the keys come from one dictionary and
                // the target is cleared at the start of AsyncBackup.
                serializableRawObjects.Add(backupFile.Key, rawData);
            }
        }
        private void SecondaryStorageCheck(string token)
        {
            string fileToken = PersistencyStrings.LocalCopyStorageToken;
            // Here token is a data key; the directory comes from this.token.
            isLocalCopyAvailable = File.Exists(Path.Combine(this.token, String.Format(fileToken, token)));
        }
        private void SecondaryStorageCleanup(string token)
        {
            string fileToken = PersistencyStrings.LocalCopyStorageToken;
            // Called only for keys the cloud confirmed. File.Delete does not throw when the file
            // is already gone.
            File.Delete(Path.Combine(this.token, String.Format(fileToken, token)));
        }
        private void DecompressString(ref string rawData)
        {
            // Content that already starts with '<' is taken as plain XML and left as it is, so
            // compressed and uncompressed cloud entries can both be read; any other content has
            // every space turned into '+' and is then decompressed.
            if (rawData[0] != '<')
            {
                rawData = rawData.Replace(" ", "+");
                rawData = StringCompressor.DecompressString(rawData);
            }
        }
        //[GUI] 

        // [0] clear
        private void ClearLocalStateFields()
        {
            serializableRawObjects.Clear();
            primaryActionResult.Clear();
            secondaryActionResult.Clear();
        }

        // [1] backup
        public void AsyncBackup(Dictionary<string, IDataObject> dataCollection, DataStorageBackupCallback callback)
        {
            // Clears before validation, so even a rejected call leaves the shared state empty.
            ClearLocalStateFields();

            if (callback != null)
                backupCallback = callback;

            // Null or empty input throws after the state has been cleared and the callback stored.
            if (dataCollection == null || dataCollection.Count == 0)
                throw new InvalidOperationException(PersistencyStrings.DataStorageEmptyDataCollectionError);

            // Order matters: SendCloudBackupRequest sends serializableRawObjects, which only the
            // local backup fills.
            SecondaryStorageBackup(dataCollection);
            SendCloudBackupRequest();
        }
        private void SendCloudBackupRequest()
        {
            // Handlers are attached on every request; a save notice detaches both, while an error
            // detaches only the error handler.
            CommunicationManager.Instance.CommunicationError += new EventHandler<CommunicationErrorEventArgs>(Backup_CommunicationError);
            CommunicationManager.Instance.Saved += new EventHandler<CloudDataUpdateEventArgs>(DataSaved);

            CommunicationManager.Instance.UpdateCloudData(serializableRawObjects);
        }
        private void DataSaved(object sender, CloudDataUpdateEventArgs e)
        {
            CommunicationManager.Instance.Saved -= new EventHandler<CloudDataUpdateEventArgs>(DataSaved);
            CommunicationManager.Instance.CommunicationError -= new EventHandler<CommunicationErrorEventArgs>(Backup_CommunicationError);
            primaryActionResult.Clear();
            DataStorageActionState res;
            foreach (var obj in e.DataUpdateStatus)
            {
                // A key gets an error message only when the cloud marked it Error. For example,
                // with keys A saved and B in Error, A's local file is deleted and B's stays, so a
                // later AsyncRestore of B reads the local copy instead of the cloud.
                res = new DataStorageActionState(obj.Value == CloudDataStatus.Error ? String.Format(PersistencyStrings.CloudDataStorageUpdateError, obj.Key) : String.Empty, null);
                primaryActionResult.Add(obj.Key, res);
                if (!res.ErrorOccured)
                {
                    SecondaryStorageCleanup(obj.Key);
                }
            }
            // The callback can be null if no AsyncBackup call ever supplied one.
            if (backupCallback != null)
            {
                backupCallback(primaryActionResult);
            }
        }

        private void Backup_CommunicationError(object sender, CommunicationErrorEventArgs e)
        {
            CommunicationManager.Instance.CommunicationError -= new EventHandler<CommunicationErrorEventArgs>(Backup_CommunicationError);
            primaryActionResult.Clear();

            foreach (var kvp in serializableRawObjects)
            {
                // Every key that was sent gets the same communication error message, because the
                // failure is not tied to a single entry.
                primaryActionResult.Add(kvp.Key, new DataStorageActionState(String.Format(LegacyErrors.GenericLegacyCommunicationException, e.ExceptionInfo.Message), null));
            }
            backupCallback(primaryActionResult);
        }

        // [2] restore
        public void AsyncRestore(string token, DataStorageRestoreCallback<T> callback)
        {
            ClearLocalStateFields();
            if (callback != null)
                restoreCallback = callback;

            DataStorageActionState state = new DataStorageActionState("", null);
            // Sets isLocalCopyAvailable, which chooses between the local path and the cloud path
            // below.
            SecondaryStorageCheck(token);
            if(isLocalCopyAvailable)
            {
                T dataObject;
                // The restored object and state are passed to restoreCallback like a cloud result.
                state = (DataStorageActionState)SecondaryStorageRestore(token, out dataObject);
                var localResult = new Dictionary<string, IDataStorageActionState>();
                localResult.Add(token, state);
                if (restoreCallback != null)
                    restoreCallback(new AsyncRestoreResult<T> { ErrorState = localResult, DataObject = dataObject });
            }
            else
            {
                // Completion arrives later through DataLoaded or Restore_CommunicationError, not
                // by returning from this call.
                SendCloudRestoreRequest(token);
            }
        }
        private void SendCloudRestoreRequest(string token)
        {
            CommunicationManager.Instance.CommunicationError += new EventHandler<CommunicationErrorEventArgs>(Restore_CommunicationError);
            CommunicationManager.Instance.Loaded += new EventHandler<CloudDataRetrieveEventArgs>(DataLoaded);

            CommunicationManager.Instance.RequestCloudData(token);
        }
        private void DataLoaded(object sender, CloudDataRetrieveEventArgs e)
        {
            CommunicationManager.Instance.Loaded -= new EventHandler<CloudDataRetrieveEventArgs>(DataLoaded);
            CommunicationManager.Instance.CommunicationError -= new EventHandler<CommunicationErrorEventArgs>(Restore_CommunicationError);
            // The number of entries the cloud reports picks how they are deserialized: several,
            // one or none.
            int cntElements = e.DataUpdateStatus.Count;
            primaryActionResult.Clear();
            T dataObject = new T();
            string content;

            if (cntElements > 1)
            {
                serializableRawObjects.Clear();
                for (int inner = 0; inner < cntElements; inner++)
			    {
                    // Each reported key must also be present in RawData; a missing one throws
                    // KeyNotFoundException out of this handler.
                    var interKVP = e.DataUpdateStatus.ToArray()[inner];
                    var interKey = interKVP.Key;
                    content = e.RawData[interKey];
                    DecompressString(ref content);
                    serializableRawObjects.Add(interKey, content);
			    }
                // The empty token makes a built-in serializer read the version, view model and
                // view entries under their fixed keys.
                Deserialize(String.Empty, ref dataObject);
                if (restoreCallback != null)
                    restoreCallback(new AsyncRestoreResult<T> { ErrorState = primaryActionResult, DataObject = dataObject });
            }
            else if (cntElements == 1)
            {
                var interKVP = e.DataUpdateStatus.ToArray()[0];
                var interKey = interKVP.Key;
                serializableRawObjects.Clear();
                content = e.RawData[interKey];
                DecompressString(ref content);
				serializableRawObjects.Add(interKey, content);
				// A single element is still deserialized with the empty token, so with a built-in
				// serializer it must contain the view model and view keys; a custom serializer reads
				// it under its own key.
				Deserialize(dataObject.UseCustomSerializer ? interKey : String.Empty, ref dataObject);
                if (restoreCallback != null)
                    restoreCallback(new AsyncRestoreResult<T> { ErrorState = primaryActionResult, DataObject = dataObject });
            }
            else if (cntElements == 0)
            {
                // No data in the cloud yields an empty object marked NoPersistedData and an empty
                // ErrorState.
                dataObject.State = PersistencyState.NoPersistedData;
                if (restoreCallback != null)
                    restoreCallback(new AsyncRestoreResult<T> { DataObject = dataObject });
            }

        }
        /// <summary>
        /// Only the error handler is detached here; DataLoaded stays attached to Loaded.
        /// </summary>
        internal void Restore_CommunicationError(object sender, CommunicationErrorEventArgs e)
        {
            CommunicationManager.Instance.CommunicationError -= new EventHandler<CommunicationErrorEventArgs>(Restore_CommunicationError);
            primaryActionResult.Clear();
            var failedKVP = new Dictionary<string, IDataStorageActionState>();
            // The failure is reported under the empty key together with the exception info, and
            // DataObject is left unset.
            failedKVP.Add(String.Empty, new DataStorageActionState((String.Format(LegacyErrors.GenericLegacyCommunicationException, e.ExceptionInfo.Message)), e.ExceptionInfo));
            restoreCallback(new AsyncRestoreResult<T> { ErrorState = failedKVP });
        }

        /// <summary>
        /// Restores a local copy for a data key. An empty key only sets DataStorageTokenError.
        /// Otherwise the object's custom deserializer or FileDataStorage reads the local file,
        /// which holds uncompressed text because only the cloud copy is compressed. Any exception
        /// becomes the error message, as its full ToString text.
        /// </summary>
        protected IDataStorageActionState SecondaryStorageRestore(string token, out T dataObject)
        {
            DataStorageActionState ret = new DataStorageActionState("", null);
            dataObject = new T();
            if (token != string.Empty)
            {
                try
                {
                    string localPath = Path.Combine(this.token, String.Format(PersistencyStrings.LocalCopyStorageToken, token));
                    if (dataObject.UseCustomSerializer)
                    {
                        ret = dataObject.CustomDeserializeFromPath(localPath);
                    }
                    else
                    {
                        ret = (DataStorageActionState)secondaryStorage.Restore(localPath, out dataObject);
                    }
                    // Set whenever no exception occurred, even if the returned state carries an
                    // error message.
                    dataObject.State = PersistencyState.SavedFromCurrentVersion;
                }
                catch (Exception e)
                {
                    ret.ErrorMessage = e.ToString();
                }
            }
            else
                ret.ErrorMessage = PersistencyStrings.DataStorageTokenError;

            return ret;
        }

        //[Primary storage] 

        /// <summary>
        /// A kiolvasáshoz szükséges adatok (tokenek) betöltése a végzi.
        /// </summary>
        protected override void Deserialize(string token, ref T dataObject)
        {
            // A custom serializer reads the element stored under the token.
            primaryActionResult.Clear();
            // A custom serializer reads the entry under the token; a key missing from
            // serializableRawObjects throws out of this method uncaught.
            if (dataObject.UseCustomSerializer)
            {
                string prepKVPObjValue = serializableRawObjects[token];
                dataObject.CustomDeserialize(prepKVPObjValue);
                dataObject.State = PersistencyState.SavedFromCurrentVersion;
                primaryActionResult.Add(token, new DataStorageActionState("", null));
            }
            else
            {
                // The empty token is the composite restore of the version, view model and view
                // entries.
                if (token == String.Empty)
                {
                    if (DeserializeVersion())
                    {
                        // Cloud data written by a newer assembly is not read at all; the caller
                        // gets the fresh object marked SavedFromNewerVersion and an empty result
                        // dictionary.
                        dataObject.State = PersistencyState.SavedFromNewerVersion;
                        return;
                    }
                    DeserializeViewModel(ref dataObject);

                    // This path needs the view model to deserialize to a ViewConfig: for any other
                    // type the as-cast gives null and reading ViewContent throws. The wrapper is a
                    // reference type, so filling it also fills dataObject.ViewContent.
                    var layoutWrapper = (dataObject as ViewConfig).ViewContent;
                    DeserializeView(ref layoutWrapper);
                    return;
                }
                // WPF + WFJ
                Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Következő elem deszerializálása: " + token + "...", Logger.LogType.Information);
                // The bytes are produced with settings.Encoding so SharpSerializer decodes the
                // same text that was stored.
                MemoryStream graphs = new MemoryStream(settings.Encoding.GetBytes(serializableRawObjects[token]));
                StringReader reader = new StringReader(serializableRawObjects[token]);
                try
                {
                    var deser = new SharpSerializer(settings);
                    deser.PropertyProvider = this.PropertyProvider;
                    dataObject = (T)deser.Deserialize(graphs);
                    dataObject.State = PersistencyState.SavedFromCurrentVersion;
                    primaryActionResult.Add(token, new DataStorageActionState("", null));
                    return;
                }

                catch (Exception e)
                {
                    // A failure here is recorded rather than thrown, and dataObject keeps the
                    // value passed in.
                    primaryActionResult.Add(token, new DataStorageActionState(String.Format(PersistencyStrings.DataStorageDeserializationError, token, e.Message), null));
                    return;
                }
                finally
                {
                    graphs.Close();
                }
            }
        }

        /// <summary>
        /// Replaces dataObject with the view model read from the fixed ViewModelToken entry; a
        /// missing entry throws before the try. On failure the raw text is logged and the exception
        /// rethrown, so DataLoaded ends without invoking the callback.
        /// </summary>
        private void DeserializeViewModel(ref T dataObject)
        {
            string viewModelToken = CloudTokens.ViewModelToken;
            string viewModelRawData = serializableRawObjects[viewModelToken];

            Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " ViewModel deszerializlásának megkezdése...", Logger.LogType.Information);

            MemoryStream mem = new MemoryStream(settings.Encoding.GetBytes(serializableRawObjects[viewModelToken]));
            StringReader reader = new StringReader(viewModelRawData);
            try
            {
                var deser = new SharpSerializer(settings);
                deser.PropertyProvider = this.PropertyProvider;
                dataObject = (T)deser.Deserialize(mem);
                dataObject.State = PersistencyState.SavedFromCurrentVersion;
                primaryActionResult.Add(viewModelToken, new DataStorageActionState("", null));
                return;
            }

            catch (Exception e)
            {
                primaryActionResult.Add(viewModelToken, new DataStorageActionState(String.Format(PersistencyStrings.DataStorageDeserializationError, viewModelToken, e.Message), null));
                Logger.Instance.LogTechnicalDetails(String.Format("{0} Deszerializáció sikertelen (\"{1}\"): {2}", ModelResources.Logger_Group_Cloud, viewModelToken, viewModelRawData));
                throw e;
            }
            finally
            {
                mem.Close();
                Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Deszerializálás kész...", Logger.LogType.Information);
            }
        }
        /// <summary>
        /// Fills the given wrapper from the fixed WPF view entry through its own CustomDeserialize.
        /// A failure logs the raw text and rethrows without adding an error entry.
        /// </summary>
        private void DeserializeView(ref LayoutWrapper wrapper)
        {
            string viewToken = CloudTokens.ViewTokenWPF;
            string viewRawData = serializableRawObjects[viewToken];
            try
            {
                Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " View deszerializálásának megkezdése...", Logger.LogType.Information);
                wrapper.CustomDeserialize(viewRawData);
                wrapper.State = PersistencyState.SavedFromCurrentVersion;
                Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Deszerializálás kész...", Logger.LogType.Information);
                primaryActionResult.Add(viewToken, new DataStorageActionState("", null));
                return;
            }
            catch (Exception e)
            {
                Logger.Instance.LogTechnicalDetails(String.Format("{0} Deszerializáció sikertelen (\"{1}\"): {2}", ModelResources.Logger_Group_Cloud, viewToken, viewRawData));
                throw e;
            }
        }
        private bool DeserializeVersion()
        {
            string versionToken = CloudTokens.VersionToken;
            string versionValue;

            if (serializableRawObjects.TryGetValue(versionToken, out versionValue))
            {
                XDocument doc = XDocument.Parse(versionValue);
                // csak azzal foglalkozom, hogy ha a markersnek rosszabb a régi verziója, mint a plusszé

                if (doc.Root != null)
                {
                    foreach (var descendant in doc.Root.Descendants("Simple"))
                    {
                        if (descendant.FirstAttribute != null)
                        {
                            // The first attribute names the VersionString property of
                            // MarkersVersion, and the last attribute is read as its value.
                            if (descendant.FirstAttribute.Value == "VersionString")
                            {
                                string[] arr = descendant.LastAttribute.Value.Split('.');

                                // GetExecutingAssembly is the assembly containing this class, the
                                // same one whose version MarkersVersion records.
                                Version localVersion = Assembly.GetExecutingAssembly().GetName().Version;

                                if (arr.Length == 4)
                                {
                                    Version cloudVersion = new Version(Int32.Parse(arr[0]), Int32.Parse(arr[1]), Int32.Parse(arr[2]), Int32.Parse(arr[3]));

                                    if (localVersion < cloudVersion)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;

        }

        protected override void Serialize(string token, IDataObject dataObject)
        {
            // Text for the cloud is produced by AsyncBackup through secondaryStorage, so calling
            // this throws InvalidOperationException.
            throw new InvalidOperationException();
        }

        public override Polenter.Serialization.Advanced.PropertyProvider PropertyProvider
        {
            get
            {
                return base.PropertyProvider;
            }
            set
            {
                // Keeps the local storage on the same provider, so local and cloud copies use the
                // same property selection.
                base.PropertyProvider = value;
                this.secondaryStorage.PropertyProvider = value;
            }
        }
    }
}
