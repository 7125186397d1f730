using System.Collections.Generic;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Cloud load reply: the status and the stored value of each item.
    /// </summary>
    public class CloudLoadResponse : CloudSaveResponse
    {
        public Dictionary<string, string> Results { get; protected set; }

        public CloudLoadResponse()
        {
            Results = new Dictionary<string, string>();
        }

        public static new CloudLoadResponse Deserialize(string[] rawData)
        {
            var response = new CloudLoadResponse { RawData = rawData };
            response.ReadItems(response.Results);
            return response;
        }
    }
}
