/*
 * Code-behind for a strategy editing control that writes user edits straight onto its bound
 * Strategy and keeps a trade summary grid consistent. Menu items, time pickers and list buttons
 * each call one Strategy member, passing a menu Tag, a picked DateTime or the selected list item.
 * On the first Loaded event it subscribes to the Strategy's BeginUpdate and EndUpdate, so the
 * grid's sort is saved before an update and restored afterwards. Each restore or grid sort
 * renumbers the rows, rebuilds running totals in displayed order, then computes drawdowns and the
 * aggregated result. Tab content load and unload events attach the chart series only while the
 * chart tab is selected, and they report tab switches through TabControlSelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using Markers.View.Charting.Core.Trading;

namespace Markers.View.Charting.UserControls.Controls
{
    /// <summary>
    /// Interaction logic for StrategyControl.xaml
    /// </summary>
    public partial class StrategyControl : UserControl
    {
        /// <summary>
        /// Stays true until StrategyInitialize runs, so the Loaded event subscribes to the Strategy
        /// at most once through this path.
        /// </summary>
        private bool isFirstLoaded = true;
        /// <summary>
        /// Last tab reported through TabControlSelectionChanged; it starts null, so the first
        /// report has a null old tab.
        /// </summary>
        private TabItem oldSelectedTab;
        /// <summary>
        /// Snapshot of the summary grid's sort, taken in Strategy_BeginUpdate and reapplied in
        /// Strategy_EndUpdate.
        /// </summary>
        SortDescriptionCollection descriptions = new SortDescriptionCollection();

        public event EventHandler<SelectionTabChangedEventArgs> TabControlSelectionChanged;

        public event EventHandler<ScrollChangedEventArgs> ScrollChanged;

        /// <summary>
        /// Strategy Dependency Property
        /// </summary>
        public static readonly DependencyProperty StrategyProperty = DependencyProperty.Register(
            "Strategy",
            typeof(Strategy),
            typeof(StrategyControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the strategy.
        /// </summary>
        /// <value>The strategy.</value>
        public Strategy Strategy
        {
            get { return (Strategy)GetValue(StrategyProperty); }
            set { SetValue(StrategyProperty, value); }
        }

        /// <summary>
        /// Exposes the named tab control from the XAML so outside code can reach its tabs and
        /// selection.
        /// </summary>
        public TabControl TabControl { get { return tabControl; } }

        public StrategyControl()
        {
            InitializeComponent();
        }

        private void OpenLong_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from any sender other than a MenuItem are ignored.
            if (sender is MenuItem)
            {
                // The menu item's Tag names the condition to add and must be a string, or the cast
                // throws.
                string option = (string)((MenuItem)sender).Tag;
                Strategy.AddLongOpenCondition(option);
            }
        }

        private void CloseLong_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                string option = (string)((MenuItem)sender).Tag;
                Strategy.AddLongCloseCondition(option);
            }
        }

        private void OpenShort_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                string option = (string)((MenuItem)sender).Tag;
                Strategy.AddShortOpenCondition(option);
            }
        }

        private void CloseShort_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                string option = (string)((MenuItem)sender).Tag;
                Strategy.AddShortCloseCondition(option);
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the EndOpenTradingTime control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs{System.Object}"/> instance containing the event data.</param>
        private void EndOpenTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue must unbox to a DateTime; a null value throws on this cast, and the same
            // holds for every time handler below.
            Strategy.EndOpenTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// Handles the ValueChanged event of the StartOpenTradingTime control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs{System.Object}"/> instance containing the event data.</param>
        private void StartOpenTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.StartOpenTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// Starts the close trading time_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>"/> instance containing the event data.</param>
        private void StartCloseTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.StartCloseTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// End the close trading time_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>"/> instance containing the event data.</param>
        private void EndCloseTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.EndCloseTradingTime = (DateTime)e.NewValue;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloading the control, for example after a tab switch, does not subscribe again.
            if(isFirstLoaded)
            {
                StrategyInitialize();
            }
        }

        /// <summary>
        /// Strategy must be set before this runs. The handlers are removed before they are added,
        /// so repeated calls leave exactly one subscription of each.
        /// </summary>
        public void StrategyInitialize()
        {
            isFirstLoaded = false;
            Strategy.BeginUpdate -= Strategy_BeginUpdate;
            Strategy.EndUpdate -= Strategy_EndUpdate;
            Strategy.BeginUpdate += Strategy_BeginUpdate;
            Strategy.EndUpdate += Strategy_EndUpdate;
        }

        private void Strategy_EndUpdate(object sender, EventArgs e)
        {
            // The default view is the shared collection view behind the grid's ItemsSource, so
            // sorting it here changes what the grid shows.
            ICollectionView icv = CollectionViewSource.GetDefaultView(summaryDataGrid.ItemsSource);
            icv.SortDescriptions.Clear();

            // The sort saved in Strategy_BeginUpdate is reapplied in its original order, which
            // keeps the primary and secondary keys the same.
            foreach (SortDescription desc in descriptions)
            {
                icv.SortDescriptions.Add(desc);
            }

            icv.Refresh();

            // The running totals are rebuilt after the refresh, so they follow the restored
            // display order.
            ReCalcCumulativeTotal(icv);
        }

        private void Strategy_BeginUpdate(object sender, EventArgs e)
        {
            // The old snapshot is cleared first so sorts from an earlier update do not pile up.
            descriptions.Clear();

            foreach (SortDescription desc in CollectionViewSource.GetDefaultView(summaryDataGrid.ItemsSource).SortDescriptions)
            {
                descriptions.Add(desc);
            }
        }

        /// <summary>
        /// Filters the start open trading time_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>"/> instance containing the event data.</param>
        private void CloudFilterStartOpenTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.CloudFilterStartOpenTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// Filters the end open trading time_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>"/> instance containing the event data.</param>
        private void CloudFilterEndOpenTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.CloudFilterEndOpenTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// Filters the start close trading time_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>"/> instance containing the event data.</param>
        private void CloudFilterStartCloseTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.CloudFilterStartCloseTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// Filters the end close trading time_ value changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>"/> instance containing the event data.</param>
        private void CloudFilterEndCloseTradingTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Strategy.CloudFilterEndCloseTradingTime = (DateTime)e.NewValue;
        }

        /// <summary>
        /// Adds the filtration cloud indicator_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void AddFiltrationCloudIndicator_Click(object sender, RoutedEventArgs e)
        {
            Strategy.AddFiltrationCloudIndicator();
        }

        /// <summary>
        /// Deletes the filtration cloud indicator_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DeleteFiltrationCloudIndicator_Click(object sender, RoutedEventArgs e)
        {
            // The `is` test also rejects null, so nothing is deleted unless a
            // FiltrationCloudIndicatorItem is selected.
            if(filtrationIndicatorListbox.SelectedItem != null && filtrationIndicatorListbox.SelectedItem is FiltrationCloudIndicatorItem)
            {
                FiltrationCloudIndicatorItem item = filtrationIndicatorListbox.SelectedItem as FiltrationCloudIndicatorItem;
                Strategy.DeleteFiltrationCloudIndicator(item);
            }
        }

        private void AddFiltrationIndicator_Click(object sender, RoutedEventArgs e)
        {
            Strategy.AddFiltrationIndicator();
        }

        private void DeleteFiltrationIndicator_Click(object sender, RoutedEventArgs e)
        {
            // This list holds the same FiltrationCloudIndicatorItem type as the cloud list, but
            // its selection goes to DeleteFiltrationIndicator.
            if (indicatorListbox.SelectedItem != null && indicatorListbox.SelectedItem is FiltrationCloudIndicatorItem)
            {
                FiltrationCloudIndicatorItem item = indicatorListbox.SelectedItem as FiltrationCloudIndicatorItem;
                Strategy.DeleteFiltrationIndicator(item);
            }
        }

        /// <summary>
        /// The button sits in the condition's row, so its DataContext is the condition; the
        /// strategy removes it on the item's Deleted event.
        /// </summary>
        private void DeleteCondition_Click(object sender, RoutedEventArgs e)
        {
            ((StrategyItem)((FrameworkElement)sender).DataContext).OnDelete();
        }

        private void TabItemContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire for content of a tab that is already reported; the comparison skips
            // it so each switch is handled once.
            if (!Object.Equals(oldSelectedTab, tabControl.SelectedItem))
            {
                if (Object.Equals(chartTab, tabControl.SelectedItem))
                {
                    // The chart series is bound to the trade summaries only when the chart tab
                    // becomes the selected tab.
                    resultSeries.ItemsSource = Strategy.TradeSummaryCollection;
                }

                if (TabControlSelectionChanged != null)
                {
                    TabControlSelectionChanged(this, new SelectionTabChangedEventArgs(oldSelectedTab, (TabItem)tabControl.SelectedItem));
                    // oldSelectedTab moves forward only when a subscriber exists, so with no
                    // subscriber the next event compares against the older tab.
                    oldSelectedTab = (TabItem)tabControl.SelectedItem;
                }
            }
        }

        private void TabItemContent_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!Object.Equals(oldSelectedTab, tabControl.SelectedItem))
            {
                // Leaving the chart tab detaches the series so it stops tracking the trade
                // summaries while hidden.
                if (Object.Equals(chartTab, oldSelectedTab))
                {
                    resultSeries.ItemsSource = null;
                }

                if (Object.Equals(chartTab, tabControl.SelectedItem))
                {
                    resultSeries.ItemsSource = Strategy.TradeSummaryCollection;
                }

                if (TabControlSelectionChanged != null)
                {
                    TabControlSelectionChanged(this, new SelectionTabChangedEventArgs(oldSelectedTab, (TabItem)tabControl.SelectedItem));
                    oldSelectedTab = (TabItem)tabControl.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Walks the view in its current display order. Each item gets a 1-based Id and a running
        /// total of Total minus Commission. For example, Totals of 100 and -30 with Commission 2
        /// each give 98, then 98 + (-30) - 2 = 66.
        /// </summary>
        private void ReCalcCumulativeTotal(ICollectionView view)
        {
            TradeSummaryItem oldItem = null;
            int i = 1;
            
            foreach (TradeSummaryItem item in view)
            {
                item.Id = i;
                i++;
                if (oldItem != null)
                {
                    item.CumulativeTotal = oldItem.CumulativeTotal + item.Total - item.Commission;
                }
                else
                {
                    item.CumulativeTotal = item.Total - item.Commission;
                }

                oldItem = item;
            }

            // Drawdown needs the finished running totals, and the aggregated result is updated
            // last so it sees both.
            CalculateDrawdown(view);
            Strategy.UpdateAggregatedResult();
        }

        /// <summary>
        /// Equity is CumulativeTotal plus SeedMoney. A new peak resets the trough, and lower values
        /// deepen it. Only items with CloseId other than -1 can set the trough. Example with
        /// SeedMoney 1000 and totals 100, 50, 80, 200: the peak is 1100, the trough is 1050 and
        /// Drawdown is 50 on the second and third items, and 1200 sets a new peak.
        /// </summary>
        private void CalculateDrawdown(ICollectionView view)
        {
            decimal maxEquity = decimal.MinValue;
            decimal minEquity = decimal.MaxValue;
            bool waitingForNextMax = false;

            decimal maxDrawdown = decimal.MinValue;
            decimal drawDownMaxPercent = decimal.MinValue;
            foreach (TradeSummaryItem item in view)
            {
                // A value that equals the current peak counts as no new high and takes the else
                // branch.
                if (maxEquity < item.CumulativeTotal + (decimal)Strategy.SeedMoney)
                {
                    // The first new high after a dip clears the trough, so later drawdowns are
                    // measured from the new peak.
                    if (waitingForNextMax)
                    {
                        waitingForNextMax = false;
                        minEquity = decimal.MaxValue;
                        maxEquity = item.CumulativeTotal + (decimal)Strategy.SeedMoney;
                    }
                    else
                    {
                        maxEquity = item.CumulativeTotal + (decimal)Strategy.SeedMoney;
                    }
                }
                else
                {
                    waitingForNextMax = true;

                    if (minEquity > item.CumulativeTotal + (decimal)Strategy.SeedMoney && item.CloseId != -1)
                    {
                        minEquity = item.CumulativeTotal + (decimal)Strategy.SeedMoney;
                    }
                }

                // Items before the first trough, and items that set a new peak, keep whatever
                // Drawdown and DrawdownPercent values they already had.
                if (maxEquity != decimal.MinValue && minEquity != decimal.MaxValue)
                {
                    item.Drawdown = maxEquity - minEquity;
                    // DrawdownPercent is a fraction of the peak equity, for example 50 / 1100 ≈
                    // 0.045, not a value scaled by 100.
                    item.DrawdownPercent = item.Drawdown / maxEquity;

                    if (maxDrawdown < item.Drawdown)
                    {
                        maxDrawdown = ( decimal)item.Drawdown;
                    }

                    if (drawDownMaxPercent < item.DrawdownPercent)
                    {
                        drawDownMaxPercent = (decimal)item.DrawdownPercent;
                    }
                }
            }

            // If no item ever set a drawdown, the sentinels are replaced with 0 before they are
            // written to the aggregated result.
            if (maxDrawdown == decimal.MinValue)
            {
                maxDrawdown = 0;
            }

            if (drawDownMaxPercent == decimal.MinValue)
            {
                drawDownMaxPercent = 0;
            }

            Strategy.AggregatedResult.MaximumDrawdown = maxDrawdown;
            Strategy.AggregatedResult.DrawDownMaxPercent = drawDownMaxPercent;
        }

        private void summaryDataGrid_Sorted(object sender, DataGridSortingEventArgs e)
        {
            ICollectionView icv = CollectionViewSource.GetDefaultView(summaryDataGrid.ItemsSource);

            // The view is refreshed before recalculating so the walk sees the current sort order.
            icv.Refresh();

            ReCalcCumulativeTotal(icv);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (ScrollChanged != null)
            {
                // The event is forwarded with the original ScrollViewer as sender, not this
                // control.
                ScrollChanged(sender, e);
            }
        }

        private void summaryDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row colours alternate by row index. Both branches assign a brush because the
            // DataGrid can reuse row containers, and a reused row would otherwise keep its old
            // colour.
            if (e.Row.GetIndex() % 2 == 0)
            {
                e.Row.Background = new SolidColorBrush(Colors.LightGray);
            }
            else
            {
                e.Row.Background = new SolidColorBrush(Colors.White);
            }
        }

        private void AllButton_Click(object sender, RoutedEventArgs e)
        {
            Strategy.SetFullIntervallum();
        }
    }

    /// <summary>
    /// Carries the previous and newly selected tabs for TabControlSelectionChanged.
    /// </summary>
    public class SelectionTabChangedEventArgs : EventArgs
    {
        public TabItem OldSelectedTabItem { get; set; }

        public TabItem NewSelectedTabItem { get; set; }

        public SelectionTabChangedEventArgs(TabItem oldSelectedTabItem, TabItem newSelectedTabItem)
        {
            this.OldSelectedTabItem = oldSelectedTabItem;
            this.NewSelectedTabItem = newSelectedTabItem;
        }
    }
}
