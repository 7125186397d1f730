using System;

namespace Markers.Persistency
{
    /// <summary>
    /// Carries one piece of data with an event.
    /// </summary>
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
