using System;

namespace Markers.Communication
{
    /// <summary>
    /// Provide args to communition error event
    /// </summary>
    public class CommunicationErrorEventArgs:EventArgs
    {
        public Exception ExceptionInfo { get; internal set;}
        public CommunicationErrorEventArgs(Exception ex)
        {
            ExceptionInfo = ex;
        }
    }
}
