/*
 * Keeps a toolbar's list of ticker items in step with the shared data store. The constructor
 * subscribes to the store's ticker-list event. Each time that event fires, the handler converts
 * the store's items to view-model items, appends them to StockMarketItems, and copies the server
 * date from the communication manager.
 */
using Markers.Communication;
using Markers.Compatibility.Charting;
using Markers.Extensions;
using Markers.Model;
using Markers.ViewModel;
using System;
using System.Collections.Generic;

namespace Markers.ViewModel
{
    public class ChartGroupToolbarViewModel : MarkersViewModel
    {
        protected QuickObservableCollection<TickerItem> tickerItems = new QuickObservableCollection<TickerItem>();
        public QuickObservableCollection<TickerItem> StockMarketItems
        {
            get { return this.tickerItems; }
            set
            {
                if (tickerItems != value)
                {
                    tickerItems = value;
                    this.OnPropertyChanged("StockMarketItems");
                }
            }
        }

        public DateTime? ServerDate { get; set; }

        public ChartGroupToolbarViewModel()
        {
            DataStore.Instance.TickerListConsumed += Store_TickerListConsumed;
        }

        private void Store_TickerListConsumed(Object sender, EventArgs e)
        {
            // AddRange runs on the existing collection without clearing it first, so every firing
            // of the event adds the store's items on top of those already listed.
            StockMarketItems.AddRange(DataStore.Instance.StockMarketItems.ToViewModelItem());

            ServerDate = CommunicationManager.Instance.ServerDate;
        }
    }
}
