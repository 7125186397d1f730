/*
 * Pairs a request with an optional callback that takes its ResponseEventArgs; both are set once in
 * the constructor, and the callback may be null.
 */
using System;
using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Communication
{
    public class QueuedMessage
    {
        public Action<ResponseEventArgs> Action { get; protected set; }
        public BaseRequest Request { get; protected set; }
        public QueuedMessage(BaseRequest request, Action<ResponseEventArgs> action = null)
        {
            Action = action;
            Request = request;
        }
    }
}
