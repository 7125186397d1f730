/*
 * Shows a grid of summary items from a SummaryViewModel and colours each row by suspended state or
 * trend. On load it applies default column visibility once, then the saved column order, column
 * visibility, gridlines and font from the view model, and it records the column order back
 * whenever the user reorders columns. Context menu actions find the TickerItem whose Id matches a
 * selected row. They then open a chart, offers or trades list, or a filtered worksheet through
 * ActivateContextMenuItem on MarkersDocumentWindow, which asks the parent SheetDocument to create
 * the view. The view model must be the DataContext before Loaded fires, because the load handler
 * reads it from there.
 */
using Divelements.SandDock;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Help;
using Markers.View.Charting.UserControls;
using Markers.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Markers.View
{
    /// <summary>
    /// Interaction logic for SummaryDocument.xaml
    /// </summary>
    public partial class SummaryDocument : MarkersDocumentWindow
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        protected internal SummaryViewModel viewModel;

        #region public properties

        // Using a DependencyProperty as the backing store for SuspendedItemBrush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SuspendedItemBrushProperty = DependencyProperty.Register("SuspendedItemBrush", typeof(Brush), typeof(SummaryDocument), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.Gray)));

        /// <summary>
        /// Brush for rows whose SummaryItem is suspended, gray by default; both Trends_LoadingRow
        /// and RepaintRows read it, so a change shows only after a repaint.
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
        public Brush SuspendedItemBrush
        {
            get { return (Brush)GetValue(SuspendedItemBrushProperty); }
            set { SetValue(SuspendedItemBrushProperty, value); }
        }

        /// <summary>
        /// DataGridのメモリ表示フラグ
        /// </summary>
        public bool IsGridlineVisible
        {
            // Only DataGridGridLinesVisibility.All reads as true, so a grid set elsewhere to
            // Horizontal or Vertical reports false.
            get
            {
                return (summaryGrid.GridLinesVisibility == DataGridGridLinesVisibility.All);
            }
            // Writes both the grid and the view model so the choice is kept with the view model;
            // it needs viewModel to be non-null.
            set
            {
                summaryGrid.GridLinesVisibility = (value) ? DataGridGridLinesVisibility.All : DataGridGridLinesVisibility.None;
                this.viewModel.IsVisibleGridLine = value;
            }
        }
        #endregion

        /// <summary>
        /// 初回ロードフラグ
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Hooks Loaded but leaves viewModel unset, so rows loaded before Loaded runs go through
        /// the null checks in Trends_LoadingRow.
        /// </summary>
        public SummaryDocument()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(SummaryDocument_Loaded);
        }
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="site">DockSite</param>
        public SummaryDocument(DockSite site)
            : this()
        {
            this.DockSite = site;
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="site">DockSite</param>
        /// <param name="vm">SummaryViewModel</param>
        public SummaryDocument(DockSite site, SummaryViewModel vm)
            : this(site)
        {
            // The docking window's Guid comes from the view model's PersistencyId, which ties this
            // window to that persisted view model.
            this.Guid = vm.PersistencyId;
            this.DataContext = vm;
            this.viewModel = vm;
        }

        /// <summary>
        /// ロード完了イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">パラメータ</param>
        private void SummaryDocument_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-read on every load and overrides any field set by the constructor; if DataContext
            // is not a SummaryViewModel, the next line throws NullReferenceException.
            this.viewModel = this.DataContext as SummaryViewModel;
            this.viewModel.CollectionUpdated += new EventHandler(ViewModel_CollectionUpdated);

            // Defaults are matched to columns by position: the nth setting sets the nth grid
            // column, and more settings than columns throws ArgumentOutOfRangeException.
            if (this.isFirstLoad)
            {
                this.isFirstLoad = false;
                var columnSetting = DefaultSettings.Instance.SummaryColumnsDefaultSettings;
                int columnCount = 0;
                foreach (var item in columnSetting)
                {
                    var visibility = System.Windows.Visibility.Visible;
                    if (!item.IsVisible)
                    {
                        visibility = System.Windows.Visibility.Collapsed;
                    }
                    this.summaryGrid.Columns[columnCount].Visibility = visibility;
                    ++columnCount;
                }
            }

            // Runs after the defaults so that saved order and visibility win over them; the
            // gridline, font and selection steps below run on every load.
            this.RestoreColumnOrder();
            this.RestoreColumnVisibility();

            // The setter also writes the same value back into the view model.
            this.IsGridlineVisible = this.viewModel.IsVisibleGridLine;

            // フォント情報のセット
            this.summaryGrid.FontFamily = this.viewModel.FontFamily;
            // The explicit cast converts the view model's FontSize to the double the grid expects.
            this.summaryGrid.FontSize = (double)this.viewModel.FontSize;
            this.summaryGrid.UnselectAll();
        }

        /// <summary>
        /// Dispatcher.Invoke runs RepaintRows on the UI thread and blocks the raising thread until
        /// it finishes, so the event may be raised from any thread.
        /// </summary>
        private void ViewModel_CollectionUpdated(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(this.RepaintRows));
        }

        /// <summary>
        /// 行が読み込まれるたびに発生
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">パラメータ</param>
        private void Trends_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Precedence is suspended first, then trend, then the grid default; for example, a
            // suspended SummaryItem is painted with SuspendedItemBrush even if it also reports a
            // trend.
            object row = e.Row.DataContext;
            if (row is SummaryItem && (row as SummaryItem).IsSuspended == true)
            {
                e.Row.Background = this.SuspendedItemBrush;
            }
            else if (row is ITrendProvider)
            {
                var ti = (ITrendProvider)row;
                // viewModel can still be null if rows load before SummaryDocument_Loaded, and then
                // a trend row keeps the background it already had.
                if (this.viewModel != null)
                {
                    switch (ti.Trend)
                    {
                        case Trend.Decreasing: e.Row.Background = this.viewModel.TrendBrushDecreasing; break;
                        case Trend.Stagnating: e.Row.Background = this.viewModel.TrendBrushStagnating; break;
                        case Trend.Increasing: e.Row.Background = this.viewModel.TrendBrushIncreasing; break;
                    }
                }
            }
            else
            {
                e.Row.Background = this.summaryGrid.RowBackground;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a ContextMenuOption, otherwise the unboxing cast throws
            // InvalidCastException.
            ContextMenuOption tag = (ContextMenuOption)((MenuItem)sender).Tag;
            if (tag == ContextMenuOption.TickerFilter)
            {
                var winTickerFilter = new TickerFilterWindow(TickerFilterWindow.TickerFilterWindowType.Summary);
                winTickerFilter.DataContext = viewModel;
                // The dialog edits a copy of the filter, so cancelling leaves viewModel.Filter
                // untouched; ResetRange applies the edited list only when ShowDialog returns true.
                winTickerFilter.Filter = viewModel.Filter.ToList();
                var result = winTickerFilter.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    viewModel.Filter.ResetRange(winTickerFilter.Filter);
                }
                return;
            }

            // Also accepts the option whose numeric value is zero, which goes to
            // ActivateContextMenuItem like the others.
            if (tag == ContextMenuOption.Chart ||
                (int)tag == 0 ||
                tag == ContextMenuOption.Offers)
            {
                // 右クリックのターゲットレコードを取得
                SummaryItem selectedTicker = summaryGrid.SelectedItem as SummaryItem;
                // The target is the grid's current SelectedItem; with nothing selected the menu
                // action does nothing.
                if (selectedTicker == null)
                {
                    return;
                }

                // 対応するTickerItemを取得
                var tickerItem =
                            (
                                from TickerItem ti in this.viewModel.StockMarketItems
                                where ti.Id == selectedTicker.Id
                                select ti
                            )
                            .FirstOrDefault();
                // The lookup takes the first TickerItem whose Id matches; no match ends the action
                // silently.
                if (tickerItem == null)
                {
                    return;
                }

                // 対象銘柄
                MarkersViewModel vm = this.ActivateContextMenuItem(tickerItem, tag);
                // The new view receives the same Broadcaster as this summary: listener view models
                // subscribe to it, an OffersViewModel has it assigned, and a null result skips
                // both.
                if (vm is IListenerViewModel)
                {
                    ((IListenerViewModel)vm).Subscribe(viewModel.Broadcaster);
                }
                else if (vm is OffersViewModel)
                {
                    ((OffersViewModel)vm).Broadcaster = viewModel.Broadcaster;
                }
            }
            else if (tag == ContextMenuOption.FilterNewWorksheet || tag == ContextMenuOption.FilterActualWorksheet)
            {
                // 右クリック
                var filter = new List<TickerItem>();
                // Every selected row adds at most one TickerItem; for example, three selected rows
                // where one Id has no match give a filter of two items, and rows sharing an Id add
                // the same item twice.
                foreach (object item in summaryGrid.SelectedItems)
                {
                    var ti = item as SummaryItem;
                    if (ti != null)
                    {
                        TickerItem ti2 =
                            (
                                from TickerItem tickerItem in viewModel.StockMarketItems
                                where tickerItem.Id == ti.Id
                                select tickerItem
                            )
                            .FirstOrDefault();
                        if (ti2 != null)
                        {
                            filter.Add(ti2);
                        }
                    }

                }

                if (tag == ContextMenuOption.FilterNewWorksheet)
                {
                    // The new worksheet gets its own filter collection but shares this document's
                    // StockMarketItems and Broadcaster.
                    var vm = this.ActivateContextMenuItem(null, tag) as SummaryViewModel;
                    if (vm != null)
                    {
                        vm.Filter = new QuickObservableCollection<TickerItem>(filter);
                        vm.StockMarketItems = this.viewModel.StockMarketItems;
                        vm.Subscribe(viewModel.Broadcaster);
                    }
                }
                else if (tag == ContextMenuOption.FilterActualWorksheet)
                {
                    // Replaces this document's filter with a new collection instead of resetting
                    // the existing one in place.
                    viewModel.Filter = new QuickObservableCollection<TickerItem>(filter);
                }
            }
        }

        #region private method
        /// <summary>
        /// The settings window receives this document so it can change its properties; rows are
        /// repainted whatever the dialog result, because LoadingRow only colours rows when they are
        /// created.
        /// </summary>
        private void SettingShow_Click(object sender, RoutedEventArgs e)
        {
            var sw = new SummarySettingsWindow(this);
            var result = sw.ShowDialog();
            this.RepaintRows();
        }

        /// <summary>
        /// Applies the same colour rules as Trends_LoadingRow to rows that already exist; items
        /// with no generated container are skipped and get coloured by LoadingRow when they load.
        /// </summary>
        private void RepaintRows()
        {
            IEnumerable items = this.summaryGrid.ItemsSource;
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                // ContainerFromItem gives null for items that have no row container yet, which the
                // null check below skips.
                var row = this.summaryGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    object row2 = row.DataContext;
                    if (row2 is SummaryItem && (row2 as SummaryItem).IsSuspended == true)
                    {
                        row.Background = this.SuspendedItemBrush;
                    }
                    else if (row2 is ITrendProvider)
                    {
                        switch (((ITrendProvider)row.DataContext).Trend)
                        {
                            case Trend.Decreasing: row.Background = viewModel.TrendBrushDecreasing; break;
                            case Trend.Stagnating: row.Background = viewModel.TrendBrushStagnating; break;
                            case Trend.Increasing: row.Background = viewModel.TrendBrushIncreasing; break;
                        }
                    }
                    else
                    {
                        row.Background = this.summaryGrid.RowBackground;
                    }
                }
            }
        }

        /// <summary>
        /// ワークシート一覧DataGrid列順復元
        /// </summary>
        private void RestoreColumnOrder()
        {
            // Saved orders are applied in ascending Index so each column lands on its saved slot.
            // Columns are matched by header text, and names with no matching column are ignored.
            if (this.viewModel.ColumnOrders != null)
            {
                foreach (var item in this.viewModel.ColumnOrders.OrderBy(i => i.Index))
                {
                    var column =
                        (from i in this.summaryGrid.Columns
                         where item.ColumnName == i.Header.ToString()
                         select i).FirstOrDefault();
                    if (column != null)
                    {
                        column.DisplayIndex = item.Index;
                    }
                }
            }
        }

        /// <summary>
        /// ワークシート一覧DataGrid列順変更イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">パラメータ</param>
        private void SummaryGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Rebuilt from scratch as a snapshot of every column's header and DisplayIndex. It
            // also runs while RestoreColumnOrder sets DisplayIndex, and replacing the list leaves
            // that method's sorted enumeration working over the old list.
            this.viewModel.ColumnOrders = new List<FilterableViewModel.ColumnOrder>();
            foreach (var item in this.summaryGrid.Columns)
            {
                this.viewModel.ColumnOrders.Add(new FilterableViewModel.ColumnOrder { ColumnName = item.Header.ToString(), Index = item.DisplayIndex });
            }
        }

        /// <summary>
        /// 縦列の表示を復元する
        /// </summary>
        private void RestoreColumnVisibility()
        {
            // Null means nothing was saved, so the column visibility set on first load stays.
            if (this.viewModel.ColumnsIsVisible == null)
            {
                return;
            }

            foreach (var item in this.summaryGrid.Columns)
            {
                var visibility = System.Windows.Visibility.Visible;
                bool b;
                // Only an explicit false hides a column; a header missing from the dictionary
                // makes the column visible. For example, a column hidden by default but absent
                // from the dictionary becomes visible here.
                if (this.viewModel.ColumnsIsVisible.TryGetValue(item.Header.ToString(), out b) == true && b == false)
                {
                    visibility = System.Windows.Visibility.Collapsed;
                }

                item.Visibility = visibility;
            }
        }

        /// <summary>
        /// Runs on both show and hide. Index instruments hide the Trades and Offers items, and
        /// other instruments show them; with no selection or no matching TickerItem the items keep
        /// their previous visibility.
        /// </summary>
        private void ContextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.ContextMenu)
            {
                // 右クリックのターゲットレコードを取得
                SummaryItem ti = summaryGrid.SelectedItem as SummaryItem;
                if (ti == null)
                {
                    return;
                }

                // 対応するTickerItemを取得
                var tickerItem =
                            (
                                from TickerItem i in this.viewModel.StockMarketItems
                                where i.Id == ti.Id
                                select i
                            )
                            .FirstOrDefault();
                if (tickerItem == null)
                {
                    return;
                }
                else if (tickerItem.Type == InstrumentType.Index)
                {
                    this.TradesMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                    this.OffersMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.TradesMenuItem.Visibility = System.Windows.Visibility.Visible;
                    this.OffersMenuItem.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
        #endregion        
    }

    /// <summary>
    /// Base for the document windows. It registers each window with the help manager while it is
    /// loaded and opens the views picked from a context menu through the parent SheetDocument.
    /// </summary>
    public abstract class MarkersDocumentWindow : DocumentWindow
    {
        /// <summary>
        /// 初期化完了フラグ
        /// </summary>
        public bool IsRestored { get; internal set; }

        public event EventHandler<EventArgs> LayoutRestored;

        /// <summary>
        /// Windows count as restored by default, and closing uses the docking library's Hide close
        /// method.
        /// </summary>
        public MarkersDocumentWindow()
            : base()
        {
            // デフォルトは初期化済み
            this.IsRestored = true;
            this.CloseMethod = WindowCloseMethod.Hide;

            this.Loaded += new RoutedEventHandler(MarkersDocumentWindow_Loaded);
            this.Unloaded += new RoutedEventHandler(MarkersDocumentWindow_Unloaded);
            this.SizeChanged += new SizeChangedEventHandler(MarkersDocumentWindow_SizeChanged);
        }

        /// <summary>
        /// Keeps the help adorners aligned with the window whenever its size changes.
        /// </summary>
        void MarkersDocumentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            BuiltInHelpManager.Instance.UpdateAdornerPositions();
        }

        void MarkersDocumentWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the Loaded handler, so a window that is unloaded and loaded again is
            // removed and then added again.
            BuiltInHelpManager.Instance.RemoveSubTree(this);
        }

        void MarkersDocumentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            BuiltInHelpManager.Instance.AddSubTree(this);
        }

        public virtual void TabClicked(object sender, MouseButtonEventArgs e)
        {
            TextBox tbox = new TextBox();
        }

        protected void OnLayoutRestored(bool updateFlag = true)
        {
            // IsRestored is set before LayoutRestored is raised, so handlers already see it as
            // true.
            this.IsRestored = true;

            if (LayoutRestored != null)
            {
                LayoutRestored(this, new EventArgs());
            }
        }

        /// <summary>
        /// コンテキストメニューの各アイテムの動作
        /// </summary>
        /// <param name="tickerItem">対象のTickerItem</param>
        /// <param name="option">表示項目</param>
        protected MarkersViewModel ActivateContextMenuItem(TickerItem tickerItem, ContextMenuOption option)
        {
            // DockSite.Parent is expected to be a SheetDocument; otherwise any listed option
            // throws NullReferenceException, while unlisted options return null without touching
            // it.
            var parentViewModel = this.DockSite.Parent as SheetDocument;
            switch (option)
            {
                case ContextMenuOption.Trades:
                    var viewModel = parentViewModel.AddTradesList(tickerItem);
                    // The new trades list is filtered to the single ticker it was opened for.
                    viewModel.Filter = new QuickObservableCollection<TickerItem> { tickerItem };
                    return viewModel;
                case ContextMenuOption.Offers:
                    return parentViewModel.AddOffersList(tickerItem);
                case ContextMenuOption.Chart:
                    return parentViewModel.AddChart(tickerItem);
                case ContextMenuOption.FilterNewWorksheet:
                    // Ignores tickerItem, which the FilterNewWorksheet caller passes as null.
                    return parentViewModel.AddSummaryList();
            }
            return null;
        }
    }
}
