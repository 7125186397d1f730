using System;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// class reserved for incoming streaming data, while a request is still running
    /// </summary>
    public class StreamResponseChunkEventArgs : EventArgs
    {
        /// <summary>
        /// Holds one decoded block or packet, which is not guaranteed to be a complete record.
        /// </summary>
        public String Chunk { get; set; }

        public StreamResponseChunkEventArgs(String chunk)
        {
            this.Chunk = chunk;
        }
    }
}
