/*
 * Plain data holder for one feed item: its header, description, link and publication time.
 */
using System;

namespace Markers.Communication.Infrastructure.Messages
{
    public class RssEntry
    {
        public string Header { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public DateTime Published { get; set; }
    }
}
