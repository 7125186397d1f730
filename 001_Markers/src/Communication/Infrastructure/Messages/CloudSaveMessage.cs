using System.Collections.Generic;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Stores each entry of Collection in the cloud under its key; values are sent as they are.
    /// </summary>
    public class CloudSaveMessage : CloudRequest
    {
        public override string PageUri { get { return "cloudsave.php"; } }

        public Dictionary<string, string> Collection { get; set; }

        protected internal override string ParamsPattern
        {
            get { return "{2}" + base.ParamsPattern; }
        }

        protected override string GetSerializedContent()
        {
            string items = string.Empty;
            foreach (KeyValuePair<string, string> item in Collection)
            {
                items += string.Format("{0}={1}&", item.Key, item.Value);
            }
            return string.Format(ParamsPattern, UserId, PROG_NAME, items);
        }
    }
}
