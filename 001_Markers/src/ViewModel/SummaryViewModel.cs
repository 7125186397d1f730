/*
 * Keeps a summary list of the items chosen in the filter in step with the data store, and saves
 * and restores its view settings. ResetCollection empties Values and passes every summary item
 * from DataStore through UpdateCollection. UpdateCollection adds filtered items that are not yet
 * shown, updates the ones already shown in place, and then raises CollectionUpdated. UpdateAdapter
 * copies the filter ids, column layout, grid, trend colors and font into Adapter for persistence.
 * RestoreFromAdapter reads them back and then swaps in a fresh adapter, so each saved state is
 * restored once.
 */
using System.Collections.Generic;
using System.Linq;
using Markers.Compatibility.Charting;
using Markers.Extensions;
using Markers.Model;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.UserControls;
using System;
using Markers.Base;
using System.Windows.Media;
using Markers.ViewModel;
using System.Xml.Serialization;

namespace Markers.ViewModel
{
    public class SummaryViewModel : ListingsViewModel<Compatibility.Charting.SummaryItem>
    {
        /// <summary>
        /// A simple collection lock
        /// </summary>
        public bool collLock = false;

        /// <summary>
        /// Custom event handler when the collection of the viewmodel has been updated
        /// </summary>
        public event EventHandler CollectionUpdated;


        /// <summary>
        /// Carries settings between UpdateAdapter and RestoreFromAdapter; the constructor and each
        /// restore replace it with an empty one.
        /// </summary>
        public SummaryViewModel.PersistencyAdapter Adapter
        {
            get;
            set;
        }


        /// <summary>
        /// Dictionary used to serialize the context menu of ListViewHeader
        /// </summary>
        public Dictionary<string, bool> ColumnsIsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with no filter and takes the grid, trend colors and font from DefaultSettings; a
        /// later RestoreFromAdapter overrides these with saved values.
        /// </summary>
        public SummaryViewModel()
            : base(null)
        { 
            Adapter = new SummaryViewModel.PersistencyAdapter();

            // Update parameters from default settings
            IsVisibleGridLine = DefaultSettings.Instance.SummaryIsVisibleGrid;
            TrendBrushIncreasing = DefaultSettings.Instance.SummaryUpColor;
            TrendBrushStagnating = DefaultSettings.Instance.SummaryStagColor;
            TrendBrushDecreasing = DefaultSettings.Instance.SummaryDownColor;
            FontFamily = DefaultSettings.Instance.SummaryFontFamily;
            FontSize = DefaultSettings.Instance.SummaryFontSize;
                
        }

        internal override void ResetCollection()
        {
            IEnumerable<Model.SummaryItem> temp = DataStore.Instance.SummaryItems;
            Values.Clear();
            UpdateCollection(temp.ToViewModelEnum());
        }

        protected override void ResetAffectedElements()
        {
            ResetCollection();
        }

        /// <summary>
        /// Items are matched to Values by Id: a filtered item not yet shown is added, and one
        /// already shown receives the new data through Update. Items are never removed here, and
        /// with an empty filter nothing changes, yet the event below still fires.
        /// </summary>
        internal override void UpdateCollection(IEnumerable<Compatibility.Charting.SummaryItem> list)
        {
            // Get all ids which are currently filtered
            IEnumerable<int> filteredIds = filter.Select(i => i.Id);

            // Check if the filter is set or there are no ids
            if (Filter.Count > 0)
            {
                // Only update items in the filter
                foreach (Compatibility.Charting.SummaryItem item in list)
                {
                    int i = item.Id;
                    // filteredIds is a deferred query over filter, so this check walks the current
                    // filter again for every incoming item.
                    if (filteredIds.Contains(i))
                    {
                        Compatibility.Charting.SummaryItem original = Values.FirstOrDefault(i2 => i2.Id == item.Id);

                        // Check if the item is already in the collection
                        if (original == null)
                            Values.Add(item);
                        else
                            original.Update(item);
                    }
                }
            }

            // Raised after every call, with null event args, so listeners refresh even when no
            // item changed.
            if (CollectionUpdated != null)
                CollectionUpdated(this, null);
        }

        public override void UpdateAdapter()
        {
            Adapter.PersistencyId = PersistencyId.ToString();
            Adapter.FilteredIds = Filter.Select(i => i.Id).ToList(); //Get all filtered item's id's
            Adapter.ColumnOrders = ColumnOrders;
            Adapter.IsVisibleGridLine = IsVisibleGridLine;
            Adapter.ColumnsIsVisible = ColumnsIsVisible;

            // The casts throw InvalidCastException unless the trend brushes are SolidColorBrush
            // instances; only their colors are stored, as strings.
            Adapter.TrendBrushIncreasingString = ((SolidColorBrush)TrendBrushIncreasing).Color.ToSerializableString();
            Adapter.TrendBrushStagnatingString = ((SolidColorBrush)TrendBrushStagnating).Color.ToSerializableString();
            Adapter.TrendBrushDecreasingString = ((SolidColorBrush)TrendBrushDecreasing).Color.ToSerializableString();

            Adapter.FontFamily = FontFamily.ToString();
            Adapter.FontSize = FontSize;
        }

        public override void RestoreFromAdapter()
        {
            // The Guid constructor throws if the stored id is null or not a valid Guid string.
            PersistencyId = new Guid(Adapter.PersistencyId);

            // Get all items with the previously filtered ids
            var newFilter = new QuickObservableCollection<TickerItem>();
            // Ids are resolved against the data store at restore time, and an id the store no
            // longer knows drops out of the filter, e.g. saved ids 3, 7 and 9 with 7 missing
            // restore a filter of 3 and 9.
            Adapter.FilteredIds.ForEach(i =>
                                            {
                                                IStockMarketItem item = DataStore.Instance.TryGetStockMarketItem(i);
                                                if (item != null) // Skip items which can't be found
                                                    newFilter.Add(item.ToViewModelItem());
                                            });

            Filter = newFilter;
            ColumnOrders = Adapter.ColumnOrders;
            ColumnsIsVisible = Adapter.ColumnsIsVisible;
            IsVisibleGridLine = Adapter.IsVisibleGridLine;

            // Only the decreasing color is checked, yet all three brushes are rebuilt together; an
            // adapter without it keeps the constructor's defaults.
            if (Adapter.TrendBrushDecreasingString != null)
            {
                TrendBrushIncreasing = new SolidColorBrush(DrawingExtension.ToColor(Adapter.TrendBrushIncreasingString));
                TrendBrushStagnating = new SolidColorBrush(DrawingExtension.ToColor(Adapter.TrendBrushStagnatingString));
                TrendBrushDecreasing = new SolidColorBrush(DrawingExtension.ToColor(Adapter.TrendBrushDecreasingString));
            }
            if (Adapter.FontFamily != null)
                FontFamily = new System.Windows.Media.FontFamily(Adapter.FontFamily);
            // A size of 0 is read as unset and keeps the current font size.
            if (Adapter.FontSize != 0)
                FontSize = Adapter.FontSize;

            // Replacing the adapter makes the restore one-shot; the next UpdateAdapter fills the
            // new one.
            Adapter = new SummaryViewModel.PersistencyAdapter();
        }


        #region Helper classes

        /// <summary>
        /// Serialized by XmlSerializer under the type name SummaryAdapter; it hides the base
        /// adapter type and adds column visibility.
        /// </summary>
        [XmlType(TypeName = "SummaryAdapter")]
        public new class PersistencyAdapter : FilterableViewModel.PersistencyAdapter
        {
            /// <summary>
            /// XmlIgnore keeps XmlSerializer, which cannot handle Dictionary types, away from this
            /// property; it carries the project's SerializationTarget attribute instead.
            /// </summary>
            [Persistency.SerializationTarget]
            [XmlIgnore]
            public Dictionary<string, bool> ColumnsIsVisible
            {
                get;
                set;
            }
        }

        #endregion
    }
}
