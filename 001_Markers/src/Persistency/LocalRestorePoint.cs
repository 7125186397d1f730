/*
 * Data object that pairs a view content string with a view configuration, both marked for
 * serialization. WorkingDir supplies the local storage directory under local application data. It
 * resolves the path and creates the directory only on first access, then returns the cached path.
 */
using System;
using System.IO;
using System.Windows;

using Markers.Model;
using Markers.View.Charting.Resources;

using Polenter.Serialization;
using Markers.ViewModel;

namespace Markers.Persistency
{
    public class LocalRestorePoint : DataObject
    {
        static string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// An empty string means the path has not been resolved yet.
        /// </summary>
        static string token = String.Empty;

        internal static string WorkingDir
        {
            get
            {
                // The directory is checked and created only here, so one removed after the first
                // access is not created again.
                if(token == String.Empty)
                {
                    token = Path.Combine(appDataPath, PersistencyStrings.FileStorageDir);
                    if(!Directory.Exists(token))
                    {
                        Directory.CreateDirectory(token);
                    }
                }
                return token;
            }
        }

        [SerializationTarget]
        public string ViewContent { get; set; }
        [SerializationTarget]
        public ViewConfig ViewConfig { get; set; }

        public LocalRestorePoint()
            : base()
        {

        }
    }
}
