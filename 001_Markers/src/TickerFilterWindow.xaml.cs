/*
 * Lets the user build a list of tickers in a dialog. Tickers can be added one at a time from a
 * tree, all at once, or in bulk through market check boxes (built from the view model's login
 * markets) combined with instrument-type check boxes. The list view's Items collection is the
 * working state: setting the Filter dependency property loads it, and the Close handler writes it
 * back to Filter. The view model arrives through DataContextChanged and must be a
 * FilterableViewModel before the window loads, because filling the market boxes reads it. The bulk
 * handlers also cast it to IListingsViewModel to fetch tickers per market. Type boxes are enabled
 * only while a market box is ticked; ticking a market adds its tickers of the ticked types, and
 * ticking a type adds that type for every ticked market.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Model.Infrastructure;
using Markers.ViewModel;
using FilteredTickerTreeItem = Markers.Compatibility.Charting.TickerTreeItem;

namespace Markers
{
    public partial class TickerFilterWindow
    {
        /// <summary>
        /// Chosen at construction; Trades leaves the FX market out of the market boxes, while
        /// Summary shows every login market.
        /// </summary>
        public enum TickerFilterWindowType
        {
            Summary,
            Trades
        }

        #region Props

        /// <summary>
        /// Set once in the constructor and read only by FillMarketLists.
        /// </summary>
        private TickerFilterWindowType type;
        /// <summary>
        /// Cache for the exchange item behind BETItem; while it is null, every read of BETItem
        /// searches StockMarketItems again.
        /// </summary>
        protected TickerItem betItem;
        /// <summary>
        /// False until the first market box click, which clears the list once and sets this flag,
        /// so the Filter preloaded into the dialog is dropped as soon as the user starts picking by
        /// market.
        /// </summary>
        private bool firstClick;
        /// <summary>
        /// Assigned only when the DataContext becomes a FilterableViewModel; any other new context
        /// leaves the previous value in place.
        /// </summary>
        protected FilterableViewModel viewModel;

        #region Dependency Properties

        /// <summary>
        /// Setting this replaces the list view's contents through OnFilterPropertyChanged. The
        /// default is null, which leaves the list empty.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(IEnumerable<TickerItem>),
                                        typeof(TickerFilterWindow),
                                        new UIPropertyMetadata(null, OnFilterPropertyChanged));

        /// <summary>
        /// Category groups the property in a designer's property grid.
        /// </summary>
        [Category("Markers Settings")]
        public IEnumerable<TickerItem> Filter
        {
            get { return (IEnumerable<TickerItem>)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        #endregion

        #region Dependency Handlers

        /// <summary>
        /// Mirrors the new value into the list view's Items directly (not through ItemsSource), so
        /// later Add and Remove calls edit the same collection. A null value clears the list and
        /// adds nothing.
        /// </summary>
        private static void OnFilterPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            IEnumerable<TickerItem> items = (IEnumerable<TickerItem>)e.NewValue;
            TickerFilterWindow window = source as TickerFilterWindow;

            window.filteredTickersListView.Items.Clear();
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                window.filteredTickersListView.Items.Add(item);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Looks up the market item whose FullName equals the BUX resource name, unless betItem
        /// already holds a value.
        /// </summary>
        protected TickerItem BETItem
        {
            get { return GetItem(ModelResources.StockExchange_BUX_Name, betItem); }
        }

        #region Methods

        /// <summary>
        /// Returns the given item unchanged when it is not null. Otherwise it returns the first
        /// StockMarketItems entry whose FullName matches, or null when nothing matches or the list
        /// is null.
        /// </summary>
        private TickerItem GetItem(string tickerName, TickerItem item)
        {
            if (item == null && viewModel.StockMarketItems != null)
            {
                item = viewModel.StockMarketItems.FirstOrDefault(i => i.FullName == tickerName);
            }
            return item;
        }

        /// <summary>
        /// The view model is taken from DataContextChanged, so the handler is hooked here, before
        /// any DataContext can be set by the caller.
        /// </summary>
        public TickerFilterWindow(TickerFilterWindowType type)
        {
            InitializeComponent();

            this.DataContextChanged += TickerFilterWindow_DataContextChanged;
            this.type = type;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillMarketLists();
        }

        /// <summary>
        /// Each market box keeps the market prefix in Tag. The click handlers later compare that
        /// tag with the BET and FX names, or match it against a ticker's FullName. Ending with
        /// SetVisibility disables the type boxes, since no market box starts ticked.
        /// </summary>
        private void FillMarketLists()
        {
            List<LoginMarket> markets = viewModel.GetLoginMarkets();
            if (markets != null)
            {
                foreach (LoginMarket market in markets)
                {
                    // If type = Summary, then we add all loginmarkets
                    // if type = Trades, then we filter out the FX marketplace
                    if (type == TickerFilterWindowType.Summary ||
                        (type == TickerFilterWindowType.Trades &&
                         market.Prefix != ModelResources.StockExchange_FX_Name))
                    {
                        CheckBox checkBox = new CheckBox();
                        checkBox.Height = 16;
                        checkBox.Margin = new Thickness(5, 0, 0, 0);
                        checkBox.Content = market.Name;
                        checkBox.Tag = market.Prefix;
                        checkBox.Click += CheckBox_Click;
                        marketStackPanel.Children.Add(checkBox);
                    }
                }
            }
            // Runs even when GetLoginMarkets returns null, so the type boxes are still set to
            // their disabled state.
            SetVisibility();
        }

        private void TickerFilterWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is FilterableViewModel)
            {
                this.viewModel = e.NewValue as FilterableViewModel;
            }
        }

        /// <summary>
        /// Maps the tree selection to the view model's own TickerItem by Id, so the list holds the
        /// same objects as StockMarketItems. A selection that is not a tree item, or an Id with no
        /// match, adds nothing.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            FilteredTickerTreeItem selectedItem = tickerTreeView.SelectedItem as FilteredTickerTreeItem;
            if (selectedItem != null)
            {
                TickerItem item = viewModel.StockMarketItems.FirstOrDefault(i => i.Id == selectedItem.Id);
                if (item != null)
                {
                    Add(item);
                }
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // A selection that is not a TickerItem becomes null, which Remove ignores.
            Remove(filteredTickersListView.SelectedItem as TickerItem);
        }

        /// <summary>
        /// Single entry point for adding; it skips null, warrants and any item the list's Contains
        /// already reports.
        /// </summary>
        protected void Add(TickerItem item)
        {
            var items = filteredTickersListView.Items;
            if (item == null || item.Type == InstrumentType.Warrant || items.Contains(item))
            {
                return;
            }
            filteredTickersListView.Items.Add(item);
        }

        /// <summary>
        /// Ignores null and items that are not in the list, so callers can pass candidates without
        /// checking first.
        /// </summary>
        protected void Remove(TickerItem item)
        {
            var items = filteredTickersListView.Items;
            if (item == null || !items.Contains(item))
            {
                return;
            }
            filteredTickersListView.Items.Remove(item);
        }

        private void RemoveAll_Click(object sender, RoutedEventArgs e)
        {
            filteredTickersListView.Items.Clear();
        }

        private void AddAll_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Add, so warrants and items already listed are skipped.
            foreach (TickerItem item in viewModel.StockMarketItems)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Copies the list into a new List and assigns it to Filter. That assignment runs
        /// OnFilterPropertyChanged, which clears the list view and refills it from that copy.
        /// Without a view model the dialog still closes with a true result but Filter is left as it
        /// was.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (this.viewModel != null)
            {
                List<TickerItem> items = new List<TickerItem>();
                foreach (var filteredItem in filteredTickersListView.Items)
                {
                    items.Add((TickerItem)filteredItem);
                }
                this.Filter = items;
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Handles every market box. SetVisibility runs first so the type boxes reflect the new set
        /// of ticked markets.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!firstClick)
            {
                filteredTickersListView.Items.Clear();
                firstClick = true;
            }

            SetVisibility();
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                IListingsViewModel vm = viewModel as IListingsViewModel;
                // Ticked: add this market's tickers of every ticked type. A null or false
                // IsChecked takes the removal branch.
                if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                {
                    SubFilterBorder.Visibility = Visibility.Visible;
                    // This box-to-type mapping must match the single-box handlers below. For
                    // example, BETa maps to BeTaMarket and Certificates maps to Certification.
                    List<InstrumentType> types = new List<InstrumentType>();
                    if (ShareCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.Share);
                    }
                    if (BETaCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.BeTaMarket);
                    }
                    if (IndexCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.Index);
                    }
                    if (IndexFuturesCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.IndexFutures);
                    }
                    if (CertificationCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.Certification);
                    }
                    if (ShareFuturesCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.ShareFutures);
                    }
                    if (InvestmentCheckBox.IsChecked.GetValueOrDefault())
                    {
                        types.Add(InstrumentType.Investment);
                    }
                    
                    // Starts empty, so a non-BET, non-FX market whose tag matches no FullName adds
                    // nothing.
                    IEnumerable<TickerItem> tickers = new List<TickerItem>();
                    if (checkBox.Tag.ToString() == ModelResources.StockExchange_BET_Name)
                    {
                        tickers = vm.GetTickersOf(BETItem.Id, types);
                    }
                    else if (checkBox.Tag.ToString() == ModelResources.StockExchange_FX_Name)
                    {
                        // FX ignores the type boxes and takes every Currency item.
                        tickers = viewModel.StockMarketItems.Where(t => t.Type == InstrumentType.Currency);
                    }
                    else
                    {
                        TickerItem item = viewModel.StockMarketItems.FirstOrDefault(i => i.FullName == checkBox.Tag.ToString());
                        if (item != null)
                        {
                            tickers = vm.GetTickersOf(item.Id, types);
                        }
                    }
                    // Add skips warrants and duplicates, so ticking a market whose tickers are
                    // partly listed only adds the missing ones.
                    foreach (TickerItem ticker in tickers)
                    {
                        Add(ticker);
                    }
                }
                else
                {
                    // Unticked: removal uses the market's whole logical group, whatever the type
                    // boxes say, so every listed ticker of that market is removed.
                    IEnumerable<TickerItem> tickers = new List<TickerItem>();
                    if (checkBox.Tag.ToString() == ModelResources.StockExchange_BET_Name)
                    {
                        tickers = vm.GetTickersByLogicalGroup(BETItem.Id);
                    }
                    else if (checkBox.Tag.ToString() == ModelResources.StockExchange_FX_Name)
                    {
                        tickers = viewModel.StockMarketItems.Where(t => t.Type == InstrumentType.Currency);
                    }
                    else
                    {
                        var item = viewModel.StockMarketItems.FirstOrDefault(i => i.FullName == checkBox.Tag.ToString());
                        if (item == null)
                        {
                            // No matching market item means nothing is removed.
                            return;
                        }
                        tickers = vm.GetTickersByLogicalGroup(item.Id);
                    }

                    // Matches are collected first and removed afterwards, because removing from
                    // Items while enumerating it would break the foreach. Matching is by Id, not
                    // by object identity.
                    List<TickerItem> toRemove = new List<TickerItem>();
                    foreach (TickerItem item in filteredTickersListView.Items)
                    {
                        if (tickers.Count(t => t.Id == item.Id) > 0)
                        {
                            toRemove.Add(item);
                        }
                    }

                    foreach (TickerItem tickerItem in toRemove)
                    {
                        Remove(tickerItem);
                    }
                }
            }
        }

        /// <summary>
        /// Each type box passes its own InstrumentType to AddOrRemoveItems.
        /// </summary>
        private void ShareCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(ShareCheckBox, InstrumentType.Share);
        }

        private void BETaCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(BETaCheckBox, InstrumentType.BeTaMarket);
        }

        private void IndexCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(IndexCheckBox, InstrumentType.Index);
        }

        private void CertificationCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(CertificationCheckBox, InstrumentType.Certification);
        }

        private void ShareFuturesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(ShareFuturesCheckBox, InstrumentType.ShareFutures);
        }

        private void IndexFuturesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(IndexFuturesCheckBox, InstrumentType.IndexFutures);
        }

        private void InvestmentCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AddOrRemoveItems(InvestmentCheckBox, InstrumentType.Investment);
        }

        /// <summary>
        /// Ticked with at least one market ticked: fetch tickers of this single type for each
        /// ticked market and add them. Otherwise remove every listed item of this type from all
        /// markets, not just from the ticked ones.
        /// </summary>
        private void AddOrRemoveItems(CheckBox checkBox, InstrumentType type)
        {
            List<CheckBox> checkedMarkers = GetCheckedMarkers();
            if (checkedMarkers.Count > 0 && checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
            {
                IListingsViewModel listingsViewModel = viewModel as IListingsViewModel;
                foreach (CheckBox markerCheckBox in checkedMarkers)
                {
                    IEnumerable<TickerItem> tickers = new List<TickerItem>();
                    List<InstrumentType> types = new List<InstrumentType>();
                    types.Add(type);
                    // Markers other than BET, FX included, are resolved by matching the tag
                    // against FullName; an unmatched tag yields the empty list and adds nothing.
                    if (markerCheckBox.Tag.ToString() == ModelResources.StockExchange_BET_Name)
                    {
                        tickers = listingsViewModel.GetTickersOf(BETItem.Id, types);
                    }
                    else
                    {
                        TickerItem item =
                            viewModel.StockMarketItems.FirstOrDefault(i => i.FullName == markerCheckBox.Tag.ToString());
                        if (item != null)
                        {
                            tickers = listingsViewModel.GetTickersOf(item.Id, types);
                        }
                    }
                    foreach (TickerItem ticker in tickers)
                    {
                        Add(ticker);
                    }
                }
            }
            else
            {
                List<TickerItem> tickersToBeRemoved = new List<TickerItem>();
                foreach (TickerItem item in filteredTickersListView.Items)
                {
                    // The BETa box (BeTaMarket) works by GroupId 2593, not by item type. Other
                    // type boxes spare items of that group, so unchecking them leaves those items
                    // for the BETa box to remove.
                    if (type != InstrumentType.BeTaMarket)
                    {
                        // Example: unticking Share removes every listed Share item except those in
                        // group 2593, which stay until the BETa box is unticked.
                        if (item.Type == type && item.GroupId != 2593)
                        {
                            tickersToBeRemoved.Add(item);
                        }
                    }
                    else
                    {
                        if (item.GroupId == 2593)
                        {
                            tickersToBeRemoved.Add(item);
                        }
                    }
                }
                foreach (TickerItem tickerItem in tickersToBeRemoved)
                {
                    Remove(tickerItem);
                }
            }
        }

        /// <summary>
        /// Only CheckBox children of the market panel count. A null IsChecked counts as not ticked.
        /// </summary>
        private List<CheckBox> GetCheckedMarkers()
        {
            List<CheckBox> checkBoxes = new List<CheckBox>();
            foreach (var child in marketStackPanel.Children)
            {
                CheckBox checkBox = child as CheckBox;
                if (checkBox != null)
                {
                    if (checkBox.IsChecked.GetValueOrDefault())
                    {
                        checkBoxes.Add(checkBox);
                    }
                }
            }
            return checkBoxes;
        }

        /// <summary>
        /// Enables all seven type boxes when at least one market box is ticked, and disables all of
        /// them otherwise; it changes IsEnabled, not Visibility.
        /// </summary>
        private void SetVisibility()
        {
            if (GetCheckedMarkers().Count > 0)
            {
                ShareCheckBox.IsEnabled = true;
                BETaCheckBox.IsEnabled = true;
                IndexCheckBox.IsEnabled = true;
                CertificationCheckBox.IsEnabled = true;
                ShareFuturesCheckBox.IsEnabled = true;
                IndexFuturesCheckBox.IsEnabled = true;
                InvestmentCheckBox.IsEnabled = true;
            }
            else
            {
                ShareCheckBox.IsEnabled = false;
                BETaCheckBox.IsEnabled = false;
                IndexCheckBox.IsEnabled = false;
                CertificationCheckBox.IsEnabled = false;
                ShareFuturesCheckBox.IsEnabled = false;
                IndexFuturesCheckBox.IsEnabled = false;
                InvestmentCheckBox.IsEnabled = false;
            }
        }

        #endregion
    }
}
