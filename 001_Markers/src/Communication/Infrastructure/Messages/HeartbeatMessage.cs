/*
 * Defines the keep-alive request sent to heartbeat.php and the parser for its reply.
 * HeartbeatResponse.Deserialize accepts a reply only when its first line contains
 * LegacyConstants.LoggedIn, ignoring case. It then reads the server time and three refresh rates
 * from the value array, and anything else ends in InvalidCastException.
 */
using System;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Used to keep the session alive.
    /// </summary>
    class HeartbeatMessage : ServiceRequest
    {
        public override string PageUri { get { return "heartbeat.php"; } }
    }

    /// <summary>
    /// Server answer to a heartbeat message.
    /// </summary>
    class HeartbeatResponse : ServiceResponse
    {
        public int IntraRefreshRate { get; internal set; }
        public int Best5RefreshRate { get; internal set; }
        public int BETRefreshRate { get; internal set; }
        public DateTime ServerTime { get; internal set; }

        internal static HeartbeatResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                var response = new HeartbeatResponse { RawData = rawData };

                try
                {
                    if (rawData[0].ToLower().Contains(LegacyConstants.LoggedIn.ToLower()))
                    {
                        // Indexes 1 to 4 are read and index 0 is skipped. Fewer than five values,
                        // or text that DateTime.Parse or Int32.Parse rejects, throws into the
                        // catch below.
                        var returnValues = BaseResponse.GetValueArray(rawData);
                        response.ServerTime = DateTime.Parse(returnValues[1]);
                        response.IntraRefreshRate = Int32.Parse(returnValues[2]);
                        response.Best5RefreshRate = Int32.Parse(returnValues[3]);
                        response.BETRefreshRate = Int32.Parse(returnValues[4]);
                    }
                    else
                    {
                        // Thrown inside the try, so the catch wraps it again and the final message
                        // embeds the InvalidHeader text.
                        throw new InvalidCastException(LegacyErrors.InvalidHeader);
                    }
                    return response;
                }
                catch (Exception e)
                {
                    throw new InvalidCastException(string.Format(LegacyErrors.DeserializationError, e.Message), e);
                }
            }
            else
            {
                throw new NullReferenceException(LegacyErrors.NullResponse);
            }
        }
    }
}
