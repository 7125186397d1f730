/*
 * Base for view models that show a filtered selection of ticker items, with display settings for
 * grid lines, three trend brushes and the font. Assigning a new Filter collection, or changing the
 * attached one, calls the abstract ResetAffectedElements so that subclasses can rebuild whatever
 * depends on the filter. UpdateAdapter copies the current state into the nested adapter as plain
 * values such as ids, colour strings and the font name. RestoreFromAdapter reads those values
 * back, looks up each id in the shared data store, and then replaces Adapter with an empty one.
 * Adapter must therefore be filled before a restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Media;

using Markers.Model;
using Markers.View.Charting.Extensions;
using Markers.Extensions;
using Markers.Compatibility.Charting;
using Markers.Persistency;

namespace Markers.ViewModel
{
    public abstract class FilterableViewModel : MarkersViewModel, IPersistencyAdapterProvider<FilterableViewModel.PersistencyAdapter>
    {
        /// <summary>
        /// UpdateAdapter fills this object and RestoreFromAdapter consumes it.
        /// </summary>
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Only the Filter setter attaches a CollectionChanged handler, so this initial instance
        /// has no handler.
        /// </summary>
        protected QuickObservableCollection<TickerItem> filter = new QuickObservableCollection<TickerItem>();
        /// <summary>
        /// The constructor gives this no default, so it stays null unless it is set or restored.
        /// </summary>
        public List<ColumnOrder> ColumnOrders { get; set; }

        public bool IsVisibleGridLine { get; set; }
        public Brush TrendBrushIncreasing { get; set; }
        public Brush TrendBrushStagnating { get; set; }
        public Brush TrendBrushDecreasing { get; set; }

        /// <summary>
        /// Called by the Filter setter after a new collection is attached, and by
        /// Filter_CollectionChanged for each change to the attached collection.
        /// </summary>
        protected abstract void ResetAffectedElements();

        public QuickObservableCollection<TickerItem> Filter
        {
            get { return this.filter; }
            set
            {
                if (filter != value)
                {
                    // Unhooks the old collection before the swap, so later edits to it no longer
                    // trigger resets.
                    if (filter != null)
                        Filter.CollectionChanged -= Filter_CollectionChanged;

                    filter = value;

                    // value must not be null, because the handler is attached through the property
                    // and would be attached to null.
                    Filter.CollectionChanged += Filter_CollectionChanged;
                    // Swapping in a new collection raises no CollectionChanged event, so the
                    // setter resets once on its own.
                    ResetAffectedElements();
                    this.OnPropertyChanged("Filter");
                }
            }
        }

        protected TickerTreeItem tickerTree = new TickerTreeItem();
        public TickerTreeItem TickerTree
        {
            get { return this.tickerTree; }
            set
            {
                if (tickerTree != value)
                {
                    tickerTree = value;
                    this.OnPropertyChanged("TickerTree");
                }
            }
        }

        protected TickerTreeItem marketStockTree = new TickerTreeItem();
        public TickerTreeItem MarketStockTree
        {
            get { return this.marketStockTree; }
            set
            {
                if (marketStockTree != value)
                {
                    marketStockTree = value;
                    this.OnPropertyChanged("MarketStockTree");
                }
            }
        }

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

        /// <summary>
        /// Every kind of change (add, remove or reset) leads to the same full reset, because the
        /// event details are never read.
        /// </summary>
        protected void Filter_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ResetAffectedElements();
        }

        /// <summary>
        /// Font properties
        /// </summary>
        private FontFamily fontFamily;

        public FontFamily FontFamily
        {
            get { return this.fontFamily; }
            set
            {
                if (fontFamily != value)
                {
                    fontFamily = value;
                    this.OnPropertyChanged("FontFamily");
                }
            }
        }
        private int fontSize;
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    this.OnPropertyChanged("FontSize");
                }
            }
        }

        /// <summary>
        /// Seeds the filter from defaultFilter when one is given, then sets the defaults: grid
        /// lines on, opaque green, yellow and red trend brushes, and Segoe UI at size 12.
        /// </summary>
        public FilterableViewModel(IEnumerable<TickerItem> defaultFilter = null)
            : base()
        {
            if (defaultFilter != null)
            {
                // These items go into the initial collection, which has no handler, so
                // construction does not call ResetAffectedElements.
                Filter.AddRange(defaultFilter);
            }
            Adapter = new PersistencyAdapter();
            IsVisibleGridLine = true;
            TrendBrushIncreasing = new SolidColorBrush(new Color() { A = 255, R = 144, G = 238, B = 144 });
            TrendBrushStagnating = new SolidColorBrush(new Color() { A = 255, R = 255, G = 255, B = 224 });
            TrendBrushDecreasing = new SolidColorBrush(new Color() { A = 255, R = 240, G = 128, B = 128 });
            FontFamily = new FontFamily("Segoe UI");
            FontSize = 12;
        }

        /// <summary>
        /// Each trend brush is cast to SolidColorBrush, so any other Brush type here throws
        /// InvalidCastException. Filter is reduced to ids; for example, items with Id 3 and 7
        /// become [3, 7].
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.PersistencyId = PersistencyId.ToString();
            Adapter.FilteredIds = Filter.Select(i => i.Id).ToList();
            Adapter.ColumnOrders = ColumnOrders;
            Adapter.IsVisibleGridLine = IsVisibleGridLine;
            Adapter.TrendBrushIncreasingString = ((SolidColorBrush)this.TrendBrushIncreasing).Color.ToSerializableString();
            Adapter.TrendBrushStagnatingString = ((SolidColorBrush)this.TrendBrushStagnating).Color.ToSerializableString();
            Adapter.TrendBrushDecreasingString = ((SolidColorBrush)this.TrendBrushDecreasing).Color.ToSerializableString();
            // FontFamily.ToString returns the family source name, which RestoreFromAdapter passes
            // back to the FontFamily constructor.
            Adapter.FontFamily = FontFamily.ToString();
            Adapter.FontSize = FontSize;
        }

        public override void RestoreFromAdapter()
        {
            // Throws unless Adapter.PersistencyId holds a valid Guid string.
            PersistencyId = new Guid(Adapter.PersistencyId);
            // The filter is built in a local collection and assigned through the setter, so the
            // handler moves to it and ResetAffectedElements runs once rather than once per item.
            QuickObservableCollection<TickerItem> filter = new QuickObservableCollection<TickerItem>();
            Adapter.FilteredIds.ForEach(i =>
            {
                // Ids the store cannot resolve are skipped. For example, saved ids [3, 7] with
                // only 3 known restore a filter of one item.
                IStockMarketItem item = Markers.Model.DataStore.Instance.TryGetStockMarketItem(i);
                if (item != null)
                {
                    filter.Add(item.ToViewModelItem());
                }
            });

            Filter = filter;
            ColumnOrders = Adapter.ColumnOrders;
            IsVisibleGridLine = Adapter.IsVisibleGridLine;
            // Only the decreasing string is checked. When it is present, all three colours are
            // restored together; otherwise the current brushes are kept.
            if (Adapter.TrendBrushDecreasingString != null)
            {
                TrendBrushIncreasing = new SolidColorBrush(Adapter.TrendBrushIncreasingString.ToColor());
                TrendBrushStagnating = new SolidColorBrush(Adapter.TrendBrushStagnatingString.ToColor());
                TrendBrushDecreasing = new SolidColorBrush(Adapter.TrendBrushDecreasingString.ToColor());
            }
            if (Adapter.FontFamily != null)
            {
                FontFamily = new FontFamily(Adapter.FontFamily);
            }
            // Zero is treated as no stored size, so the current size is kept.
            if (Adapter.FontSize != 0)
            {
                FontSize = Adapter.FontSize;
            }
            // Discards the consumed state, so Adapter holds no saved values until UpdateAdapter
            // runs again.
            Adapter = new PersistencyAdapter();
        }

        /// <summary>
        /// Pairs a column name with an index; both properties are marked for serialization and are
        /// kept as a list in ColumnOrders.
        /// </summary>
        public class ColumnOrder
        {
            [SerializationTarget]
            public int Index { get; set; }
            [SerializationTarget]
            public string ColumnName { get; set; }
        }

        /// <summary>
        /// Serialized under the XML type name FilterableAdapter. It extends the base adapter, which
        /// supplies PersistencyId.
        /// </summary>
        [XmlType(TypeName = "FilterableAdapter")]
        public class PersistencyAdapter : MarkersViewModel.PersistencyAdapter
        {
            [SerializationTarget]
            public List<int> FilteredIds { get; set; }
            [SerializationTarget]
            public List<ColumnOrder> ColumnOrders { get; set; }
            [SerializationTarget]
            public bool IsVisibleGridLine { get; set; }
            [SerializationTarget]
            public string TrendBrushIncreasingString { get; set; }
            [SerializationTarget]
            public string TrendBrushStagnatingString { get; set; }
            [SerializationTarget]
            public string TrendBrushDecreasingString { get; set; }
            [SerializationTarget]
            public string FontFamily { get; set; }
            [SerializationTarget]
            public int FontSize { get; set; }

            /// <summary>
            /// FilteredIds starts as an empty list, so RestoreFromAdapter can iterate it even on a
            /// fresh adapter. ColumnOrders and the colour and font strings start as null.
            /// </summary>
            public PersistencyAdapter()
            {
                FilteredIds = new List<int>();
            }
        }
    }
}
