using System;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// class, being utilised when receiving a regular HTML response
    /// </summary>
    public class ResponseEventArgs:EventArgs
    {
        /// <summary>
        /// One entry per response line with line breaks removed.
        /// </summary>
        public string[] Response { get; set; }
        public ResponseEventArgs(string[] response)
        {
            Response = response;
        }
    }
}
