using System;

namespace Markers.Communication
{
    /// <summary>
    /// exception when serialization or string parsing  problem
    /// </summary>
    public class CloudSerializationException : Exception
    {
        /// <summary>
        /// Get unparsed raw content
        /// </summary>
        public string[] RawContent { get;internal set; }

        public CloudSerializationException(string[] raw, string msg, Exception innerException):base(msg,innerException)
        {
            RawContent = raw;
            Data.Add("RawContent", raw);
        }

        public CloudSerializationException(string[] raw, string msg) : base(msg)
        {
            RawContent = raw;
            Data.Add("RawContent", raw);
        }
    }

}
