/*
 * Lets the user pick a TickerItem from an auto-complete box fed by ItemsSource and publishes the
 * pick through SelectedTicker. Under the default filter, typed text matches names by prefix. Radio
 * buttons swap in category filters: indices, currencies, minerals and energies, or the children of
 * the items named BUX, ATX and DAX. Choosing a category also opens the drop-down. A pick is
 * committed by the add button, by Enter, or by clicking an item in the drop-down; each path ends
 * in UpdateSelectedTicker, which then clears the text. Any key release brings back the default
 * filter, and a change in the source collection refills the box with unexpired items ordered by
 * type.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using System.Collections.Specialized;
using Markers.Base;
using System.Linq;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting
{
    public partial class TickerFinder : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Set only when a pick is committed in UpdateSelectedTicker; it becomes null when typed
        /// text matches no item.
        /// </summary>
        public static readonly DependencyProperty SelectedTickerProperty =
            DependencyProperty.Register("SelectedTicker", typeof(TickerItem), typeof(TickerFinder),
                new UIPropertyMetadata(null));

        [Category("Markers Settings")]
        public TickerItem SelectedTicker
        {
            get { return (TickerItem)GetValue(SelectedTickerProperty); }
            set { SetValue(SelectedTickerProperty, value); }
        }

        /// <summary>
        /// Each new value goes straight to the box. If it raises CollectionChanged, later changes
        /// refill the box through a filtered query.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<TickerItem>), typeof(TickerFinder),
                new UIPropertyMetadata(null, OnItemsSourcePropertyChanged));

        [Category("Markers Settings")]
        public IEnumerable<TickerItem> ItemsSource
        {
            get { return (IEnumerable<TickerItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Registered as DateTime? to match the wrapper; reads come back boxed and cast to the
        /// nullable form.
        /// </summary>
        public static readonly DependencyProperty ServerDateProperty =
            DependencyProperty.Register("ServerDate", typeof(DateTime?), typeof(TickerFinder));

        /// <summary>
        /// Compared with each item's ExpirationDate when the list is refilled after a collection
        /// change.
        /// </summary>
        public DateTime? ServerDate
        {
            get { return (DateTime?)GetValue(ServerDateProperty); }
            set { SetValue(ServerDateProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string; each change is copied to the Header text shown while the
        /// box is empty.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(TickerFinder),
                new UIPropertyMetadata(string.Empty, OnWatermarkTextPropertyChanged));

        [Category("Markers Settings")]
        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }
        #endregion Dependency Properties

        #region Protected Members

        /// <summary>
        /// Fields handed to GetItem; while a field is null, the lookup searches ItemsSource on each
        /// access.
        /// </summary>
        protected TickerItem betItem = null;
        protected TickerItem atxItem = null;
        protected TickerItem daxItem = null;
        /// <summary>
        /// The category button checked last; ResetDefaultFilter unchecks it.
        /// </summary>
        protected RadioButton lastSelectedButton = null;
        /// <summary>
        /// Set by a mouse press on a drop-down element and cleared by TickerACB_DropDownClosed, so
        /// the drop-down commits a pick only when it closes after such a click.
        /// </summary>
        protected bool clicked = false;

        /// <summary>
        /// The item whose FullName is exactly BUX; Filter_BET matches other items' ParentId against
        /// its Id.
        /// </summary>
        protected TickerItem BETItem
        {
            get { return GetItem("BUX", betItem); }
        }

        protected TickerItem ATXItem
        {
            get { return GetItem("ATX", atxItem); }
        }

        protected TickerItem DAXItem
        {
            get { return GetItem("DAX", daxItem); }
        }

        /// <summary>
        /// Returns the given item when it is not null; otherwise returns the first ItemsSource
        /// entry with that FullName, or null when nothing matches or there is no source.
        /// </summary>
        private TickerItem GetItem(string tickerName, TickerItem item)
        {
            if (item == null && ItemsSource != null)
            {
                item = ItemsSource.FirstOrDefault(i => i.FullName == tickerName);
            }
            return item;
        }
        #endregion Protected Members

        #region Constructor

        public TickerFinder()
        {
            InitializeComponent();
            // Makes Filter_Default active from the start. The lines below switch the box to Custom
            // mode so it uses ItemFilter, and assign the filter again.
            ResetDefaultFilter();
            TickerACB.KeyUp += new KeyEventHandler(TickerACB_KeyUp);
            TickerACB.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TickerACB_PreviewMouseLeftButtonDown);
            TickerACB.DropDownClosed += new RoutedPropertyChangedEventHandler<bool>(TickerACB_DropDownClosed);
            // In Custom mode the box calls ItemFilter for each item, which lets the category
            // filters ignore the typed text.
            TickerACB.FilterMode = AutoCompleteFilterMode.Custom;
            TickerACB.ItemFilter = Filter_Default;
        }

        #endregion Constructor

        #region Dependency Properties Events Handlers
        /// <summary>
        /// Unpacks the old and new sequences so OnItemsSourceChanged can move the CollectionChanged
        /// subscription from one to the other.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sender = source as TickerFinder;
            IEnumerable<TickerItem> oldV = (IEnumerable<TickerItem>)e.OldValue;
            IEnumerable<TickerItem> newV = (IEnumerable<TickerItem>)e.NewValue;
            sender.OnItemsSourceChanged(oldV, newV);
        }

        private static void OnWatermarkTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as TickerFinder).OnWatermarkTextChanged(e.NewValue as string);
        }

        #endregion Dependency Properties Events Handlers

        #region Events Handlers
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectedTicker();
        }
        #endregion Events Handlers

        #region Methods
        private void UpdateSelectedTicker()
        {
            // A highlighted drop-down item comes first; otherwise the typed text is resolved
            // against the box's current items.
            if (TickerACB.SelectedItem == null)
            {
                string searchText = TickerACB.SearchText;
                if (searchText == string.Empty)
                {
                    return;
                }

                var filter = TickerACB.ItemFilter;
                object value = null;
                // Delegate equality compares both target and method, so this is true whenever the
                // default filter is active, even though each assignment creates a new delegate.
                if (filter == Filter_Default)
                {
                    // Tries an exact, case-insensitive match first. With items DAXFUT and DAX and
                    // the text dax, the prefix filter alone would return DAXFUT, but this search
                    // returns DAX.
                    value = Search(Filter_Default_Equality, searchText);
                }

                // Falls back to the first item that passes the active filter. Under a category
                // filter that is the category's first item, whatever was typed. If nothing
                // matches, SelectedTicker becomes null.
                SelectedTicker = ((value == null) ? Search(filter, searchText) : value) as TickerItem;
            }
            else
            {
                SelectedTicker = TickerACB.SelectedItem as TickerItem;
            }

            // Clearing the text after each commit leaves the box empty for the next search and
            // brings the watermark back.
            TickerACB.Text = "";
        }

        /// <summary>
        /// Scans in the box's item order, which after a collection change is the type-ordered
        /// query, and returns the first hit or null.
        /// </summary>
        private object Search(AutoCompleteFilterPredicate<object> filter, string searchText)
        {
            if (TickerACB.ItemsSource == null)
            {
                return null;
            }
            foreach (var o in TickerACB.ItemsSource)
            {
                if(filter(searchText, o))
                {
                    return o;
                }
            }
            return null;
        }
        
        #endregion Methods

        #region Sub-Methods
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton target = sender as RadioButton;
            SelectRadioButton(target);
        }

        /// <summary>
        /// Click also covers a button that is already checked, for which Checked does not fire
        /// again, so clicking it again reapplies the filter and reopens the drop-down.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton target = sender as RadioButton;

            if (target.IsChecked ?? false)
            {
                SelectRadioButton(target);
            }
        }
        private void SelectRadioButton(RadioButton rb)
        {
            // The button's Tag must hold a TickerFilterOptions value, or this cast throws.
            TickerFilterOptions tag = (TickerFilterOptions)rb.Tag;
            // Without the box, no filter is set and the button is not remembered.
            if (TickerACB != null)
            {
                switch (tag)
                {
                    case TickerFilterOptions.All:
                        TickerACB.ItemFilter = Filter_All;
                        break;
                    case TickerFilterOptions.Indices:
                        TickerACB.ItemFilter = Filter_Indices;
                        break;
                    case TickerFilterOptions.Currencies:
                        TickerACB.ItemFilter = Filter_Currencies;
                        break;
                    case TickerFilterOptions.MineralsAndEnergies:
                        TickerACB.ItemFilter = Filter_MineralsAndEnergies;
                        break;
                    case TickerFilterOptions.BET:
                        TickerACB.ItemFilter = Filter_BET;
                        break;
                    case TickerFilterOptions.ATX:
                        TickerACB.ItemFilter = Filter_ATX;
                        break;
                    case TickerFilterOptions.DAX:
                        TickerACB.ItemFilter = Filter_DAX;
                        break;
                    default:
                        TickerACB.ItemFilter = Filter_Default;
                        break;
                }

                // Opening the drop-down shows the category list at once, before anything is typed.
                TickerACB.IsDropDownOpen = true;
                lastSelectedButton = rb;
            }
        }

        private bool Filter_Default(string search, object value)
        {
            // Case-insensitive prefix match: the text da matches DAX.
            return (value as TickerItem).FullName.ToUpperInvariant().StartsWith(search.ToUpperInvariant());
        }

        private bool Filter_Default_Equality(string search, object value)
        {
            return (value as TickerItem).FullName.ToUpperInvariant() == search.ToUpperInvariant();
        }

        /// <summary>
        /// The category filters ignore the search text, so the drop-down lists the whole category
        /// no matter what is typed.
        /// </summary>
        private bool Filter_All(string search, object value)
        {
            return true;
        }

        private bool Filter_Indices(string search, object value)
        {
            var item = value as TickerItem;
            return item.Type == InstrumentType.Index || item.Type == InstrumentType.IndexFutures;
        }

        private bool Filter_Currencies(string search, object value)
        {
            return (value as TickerItem).Type == InstrumentType.Currency;
        }

        private bool Filter_MineralsAndEnergies(string search, object value)
        {
            var item = value as TickerItem;
            return item.Type == InstrumentType.Minerals || item.Type == InstrumentType.Energy;
        }

        private bool Filter_BET(string search, object value)
        {
            // Keeps items whose ParentId equals the BUX item's Id; if there is no such item,
            // nothing passes.
            return BETItem == null ? false : (value as TickerItem).ParentId == BETItem.Id;
        }

        private bool Filter_ATX(string search, object value)
        {
            return ATXItem == null ? false : (value as TickerItem).ParentId == ATXItem.Id;
        }

        private bool Filter_DAX(string search, object value)
        {
            return DAXItem == null ? false : (value as TickerItem).ParentId == DAXItem.Id;
        }

        private void ResetDefaultFilter()
        {
            // Acts only when some other filter is active, so key releases under the default filter
            // change nothing.
            if (TickerACB.ItemFilter != Filter_Default)
            {
                if (lastSelectedButton != null)
                {
                    lastSelectedButton.IsChecked = false;
                }
                TickerACB.ItemFilter = Filter_Default;
            }
                

        }

        protected void TickerACB_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits first. The reset below runs on every key release, so typing after
            // choosing a category goes back to prefix matching.
            if (e.Key == Key.Return)
            {
                UpdateSelectedTicker();  
            }

            ResetDefaultFilter();
            
        }

        private void TickerACB_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a TextBlock or Border counts as an item click; presses elsewhere do not
            // set the flag.
            if (e.OriginalSource is TextBlock || e.OriginalSource is System.Windows.Controls.Border)
            {
                clicked = true;
            }
        }

        private void TickerACB_DropDownClosed(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            // If the drop-down closes without a click or without a selected item, the flag stays
            // as it is and nothing is committed.
            if(TickerACB.SelectedItem != null && clicked)
            {
                clicked = false;
                UpdateSelectedTicker();
            }
        }

        private void TickerACB_TextChanged(object sender, RoutedEventArgs e)
        {
            // The Header works as a watermark and is visible only while the box text is empty.
            Header.Visibility = TickerACB.Text == "" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnItemsSourceChanged(IEnumerable<TickerItem> oldV, IEnumerable<TickerItem> newV)
        {
            // The new sequence is shown unfiltered until its first CollectionChanged.
            TickerACB.ItemsSource = newV;

            // Moving the handler from the old collection to the new one stops a replaced
            // collection from refilling the box.
            var col = oldV as INotifyCollectionChanged;
            if (col != null)
            {
                col.CollectionChanged -= CollectionChanged;
            }
            if (newV != null)
            {
                col = newV as INotifyCollectionChanged;
                if (col != null)
                {
                    col.CollectionChanged += CollectionChanged;
                }
            }
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The deferred query is rebuilt from ItemsSource, not from the sender, on each change.
            // Items with no ExpirationDate always stay. When ServerDate is null the lifted
            // comparison is false, so only those items stay. orderby is stable, so items of the
            // same Type keep their source order.
            TickerACB.ItemsSource =                 
                from t in ItemsSource
                where t.ExpirationDate == null || t.ExpirationDate > ServerDate
                orderby t.Type
                select t;
        }

        private void OnWatermarkTextChanged(string value)
        {
            Header.Text = value;
        }
        #endregion Sub-Methods
    }
}
