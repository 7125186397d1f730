/*
 * Carries the text downloaded by VersionChecker to VersionDownloadCompleted handlers.
 */
using System;

namespace Markers.Communication.Infrastructure
{
    public class VersionDownloadCompletedEventArgs : EventArgs
    {
        public String Version { get; set; }
    }
}
