/*
 * Keeps a single process-wide logger that adds each entry to an observable in-memory list and
 * appends it, formatted, to a per-day UTF-8 file. The first read of Instance builds the folder
 * path under local application data, creates the collections and today's file, and then deletes
 * old files. Log needs that setup to have run, because the cache and the file name are set there.
 * CachedLogEntry.ToString formats every line, and the logger's own ToString joins those lines into
 * the text used for issue reports. A second list holds server-related details, which are never
 * written to the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Markers.Model.Infrastructure;

namespace Markers
{
    public class Logger
    {
        /// <summary>
        /// Only the constructor and subclasses can set the properties, so entries in the cache do
        /// not change after they are created.
        /// </summary>
        public class CachedLogEntry
        {
            public DateTime Date
            {
                get;
                protected set;
            }

            public LogType Type
            {
                get;
                protected set;
            }

            public string Message
            {
                get;
                protected set;
            }
        

            public CachedLogEntry (DateTime date, string message, LogType type = LogType.Error)
            {
                this.Date = date;
                this.Type = type;
                this.Message = message;
            }

            /// <summary>
            /// Values outside the three defined members map to 'U'.
            /// </summary>
            private static char ConvertLogType (LogType logType)
            {
                switch (logType)
                {
                    case LogType.Error: return 'E';
                    case LogType.Information: return 'I';
                    case LogType.Warning: return 'W';
                    default : return 'U';
                }
            }


            public override string ToString ()
            {
                // The mask receives the one-letter type as {0}, the timestamp as {1} and the
                // message as {2}.
                return string.Format (ModelResources.Logger_MessageToStringMask, ConvertLogType (Type), Date, Message);
            }
        }

        /// <summary>
        /// Numbering starts at 1, so an unset value of 0 is not a defined member and formats as
        /// 'U'.
        /// </summary>
        public enum LogType { Error = 1, Information, Warning };

        private const string LOG_FOLDER_NAME = "Logs";
        /// <summary>
        /// Year, month and day are inserted without padding, so a single-digit month or day gives a
        /// single digit in the name.
        /// </summary>
        private const string LOG_FILENAME_FORMAT = "Markers_Log_{0}_{1}_{2}.log";
        private const int PURGE_DAYS = 14;

        protected static volatile  Logger instance = null;
        private static readonly object padlock = new object ();

        public static Logger Instance
        {
            get
            {
                // Every read takes the lock, so creation, setup and purging run on one thread only
                // and only once.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new Logger ();
                        instance.Initialize ();
                        instance.DeleteOldMessages ();
                    }
                    return instance;
                }
            }
        }


        public ObservableCollection<CachedLogEntry> LogCache { get; protected set; }
        public ObservableCollection<string> ServerRelatedIssues { get; protected set; }
        public string LogDirectoryPath
        {
            get { return docFolder; }
        }

        protected string fileName = string.Empty;

        /// <summary>
        /// Holds the local application data root until Initialize appends the storage folder and
        /// the Logs folder.
        /// </summary>
        private string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        protected Logger () { }

        public void Initialize ()
        {
            PlatformDependentInitialize ();
            LogCache = new ObservableCollection<CachedLogEntry> ();
            ServerRelatedIssues = new System.Collections.ObjectModel.ObservableCollection<string>();
            CreateFile ();
        }

        private void PlatformDependentInitialize ()
        {
            docFolder = Path.Combine(docFolder, View.Charting.Resources.PersistencyStrings.FileStorageDir, LOG_FOLDER_NAME);
        }

        private void CreateFile ()
        {
            if (!Directory.Exists (docFolder))
                Directory.CreateDirectory (docFolder);

            string fileNameExt = string.Format (LOG_FILENAME_FORMAT, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            // The file name is fixed here, so every later write goes to the file for the day on
            // which Initialize ran.
            fileName = Path.Combine (docFolder, fileNameExt);
            if (!File.Exists (fileName))
                File.Create (fileName).Close ();
        }

        private void DeleteOldMessages ()
        {
            DirectoryInfo info = new DirectoryInfo (docFolder);
            // Every file in the folder counts, whatever its name; for example, a file last written
            // 15 days ago is deleted, while one written 13 days ago is kept.
            IEnumerable<FileInfo> oldLogs = info.EnumerateFiles ()
                                                        .Where (f => f.LastWriteTime < DateTime.Now.AddDays (-PURGE_DAYS));
            foreach (FileInfo file in oldLogs)
                file.Delete ();
        }

        private void PlatformDependentLogging (string message, LogType type)
        {
            CachedLogEntry entry = new CachedLogEntry (DateTime.Now, message, type);

            LogCache.Add (entry);
            // The file is opened in append mode and closed for each entry, so the line is on disk
            // by the time Log returns.
            using (StreamWriter sw = new StreamWriter (fileName, true, Encoding.UTF8))
            {
                sw.WriteLine (entry.ToString ());
            }
        }

        public void Log (string message, LogType type)
        {
            PlatformDependentLogging (message, type);
        }

        /// <summary>
        /// An entry with no type given is logged as an Error.
        /// </summary>
        public void Log (string message)
        {
            Log (message, LogType.Error);
        }

        /// <summary>
        /// Details are kept in memory only and are not written to the log file.
        /// </summary>
        public void LogTechnicalDetails (string detail)
        {
            ServerRelatedIssues.Add (detail);
        }

        /// <summary>
        /// Each entry is followed by a newline; an empty cache gives an empty string.
        /// </summary>
        public override string  ToString ()
        {
 	         string concatenatedLogs  = string.Empty;
             foreach (CachedLogEntry entry in LogCache)
                 concatenatedLogs += entry.ToString () + Environment.NewLine;
             return concatenatedLogs;
        }
    }
}
