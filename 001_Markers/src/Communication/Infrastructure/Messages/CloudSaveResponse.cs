/*
 * Cloud replies are turned into typed results here: the raw lines are joined back with newlines
 * and parsed as one XML document, and each item's status, plus its text for a load reply, is
 * recorded by key.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Cloud reply: &lt;cloud&gt;&lt;item key=".." status="CloudDataStatus name"&gt;value&lt;/item&gt;...&lt;/cloud&gt;.
    /// </summary>
    public class CloudSaveResponse : ServiceResponse
    {
        public Dictionary<string, CloudDataStatus> DataUpdateStatus { get; protected set; }

        public CloudSaveResponse()
        {
            DataUpdateStatus = new Dictionary<string, CloudDataStatus>();
        }

        public static CloudSaveResponse Deserialize(string[] rawData)
        {
            // RawData has to be set before ReadItems runs, because ReadItems parses it.
            var response = new CloudSaveResponse { RawData = rawData };
            // With null only statuses are kept; CloudLoadResponse passes its Results so that
            // values are filled too.
            response.ReadItems(null);
            return response;
        }

        /// <summary>
        /// Fills DataUpdateStatus and, when given, values with each item's text.
        /// </summary>
        protected void ReadItems(Dictionary<string, string> values)
        {
            foreach (XElement item in XDocument.Parse(string.Join("\n", RawData)).Root.Elements("item"))
            {
                // A duplicate key overwrites the earlier entry in both dictionaries.
                string key = item.Attribute("key").Value;
                // The status name is matched ignoring case; a name that is not in CloudDataStatus
                // makes Enum.Parse throw.
                DataUpdateStatus[key] = (CloudDataStatus)Enum.Parse(typeof(CloudDataStatus), item.Attribute("status").Value, true);
                if (values != null)
                {
                    values[key] = item.Value;
                }
            }
        }
    }
}
