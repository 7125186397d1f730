using System;
using System.Collections.Generic;

namespace Markers.Communication
{
    /// <summary>
    /// event arg when cloud data updated
    /// </summary>
    public class CloudDataUpdateEventArgs : EventArgs
    {
        public Dictionary<string, CloudDataStatus> DataUpdateStatus { get; protected set; }
        public CloudDataUpdateEventArgs(Dictionary<string, CloudDataStatus> dataUpdateStatus)
        {
            DataUpdateStatus = dataUpdateStatus;
        }

    }

    /// <summary>
    /// event arg for retrieving raw csv data from Markers cloud
    /// </summary>
    public class CloudDataRetrieveEventArgs:CloudDataUpdateEventArgs
    {
        /// <summary>
        /// Gets the raw data p: ticker|interval d: datastring 
        /// </summary>
        public Dictionary<string, string> RawData { get; protected set; }
        public CloudDataRetrieveEventArgs(Dictionary<string, CloudDataStatus> dataUpdateStatus, Dictionary<string, string> rawData):base(dataUpdateStatus)
        {
            RawData = rawData;
        }
    }
}
