using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using System.Globalization;
using Markers.Compatibility.Charting;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// an Rss Reader to retrieve the a given xml packet from a source
    /// </summary>
    public class RssReader
    {
        /// <summary>
        /// Declared for the slash module but not used in the query below.
        /// </summary>
        private XNamespace slashNamespace = "http://purl.org/rss/1.0/modules/slash/";

        public IEnumerable<RssEntry> Posts { get; private set; }
        /// <summary>
        /// asynchronous web client, that uses an action to return the packet to the caller
        /// </summary>
        /// <param name="url">the link to be queried for rss feed</param>
        /// <param name="completed">action to determine the outcome/state of the client once the operation is finished</param>
        public void GetFeed(string url, Action<QuickObservableCollection<RssEntry>> completed)
        {
            var webClient = new WebClient { Encoding = Encoding.UTF8 };
            // Created but not passed to DateTime.Parse below, so publish dates are parsed with the
            // current thread culture.
            var culture = new CultureInfo("hu-HU"); 
            webClient.DownloadStringCompleted += delegate(object s, DownloadStringCompletedEventArgs e)
            {
                try
                {
                    // A single item missing any of the four elements throws and discards the whole
                    // feed.
                    var items =
                        from item in XDocument.Parse(e.Result).Descendants(LegacyConstants.RSS_Item)
                        select new RssEntry
                        {
                            Header = item.Element(LegacyConstants.RSS_Title).Value,
                            Published = DateTime.Parse(item.Element(LegacyConstants.RSS_Published).Value),
                            Url = item.Element(LegacyConstants.RSS_Link).Value,
                            Description = item.Element(LegacyConstants.RSS_Description).Value
                        };
                    // The query is run here, so parse errors surface inside this try block.
                    completed(new QuickObservableCollection<RssEntry>(items.ToList()));
                }
                catch (Exception)
                {
                }
            };
            // The completion handler runs on the captured context when one exists. On download
            // failure, e.Result throws inside the try, so completed is never called.
            webClient.DownloadStringAsync(new Uri(url));
        }
    }
}
