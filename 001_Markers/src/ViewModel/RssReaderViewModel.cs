/*
 * Exposes a titled list of RSS entries and loads it once in the constructor. RefreshRSS reads the
 * feed address from the RSS_URL application setting, falling back to a built-in constant, and its
 * callback replaces Items as a whole. Only the persistency id is saved and restored.
 */
using System;
using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using Markers.Compatibility.Charting;
using Markers.ViewModel.Infrastructure.Resources;
using Markers.View.Charting.Extensions;
using Markers.Persistency;

namespace Markers.ViewModel
{
    public class RssReaderViewModel : MarkersViewModel
    {
        private string title;
        private QuickObservableCollection<RssEntry> items = new QuickObservableCollection<RssEntry>();

        public RssReaderViewModel()
        {
            Adapter = new PersistencyAdapter();
            Title = UIMessages.RssTitle;
            RefreshRSS();
        }

        public QuickObservableCollection<RssEntry> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public void RefreshRSS()
        {
            var rssReader = new RssReader();
            // Each refresh creates a new reader. The callback swaps in the returned collection,
            // and the Items setter raises a change notification every time, even when the result
            // is unchanged.
            rssReader.GetFeed(System.Configuration.ConfigurationManager.AppSettings["RSS_URL"] ?? LegacyConstants.RSS_URL, posts => {
                Items = posts;
            });
        }

        public PersistencyAdapter Adapter
        {
            get;
            set;
        }

        public override void UpdateAdapter()
        {
            Adapter.PersistencyId = PersistencyId.ToString();
        }

        /// <summary>
        /// Restores only the id and then replaces the adapter with a fresh one.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            PersistencyId = new Guid(Adapter.PersistencyId);
            Adapter = new PersistencyAdapter();
        }
    }
}
