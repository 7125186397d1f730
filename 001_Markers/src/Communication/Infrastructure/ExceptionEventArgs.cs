using System;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// exceptions without a particular known reason, but somehow encountered and recorded by the communication layer
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public Exception ExceptionInfo { get; internal set; }
        public BaseRequest Request { get; internal set; }
        public ExceptionEventArgs(Exception ex, BaseRequest request)
        {
            ExceptionInfo = ex;
            Request = request;
        }
    }
}
