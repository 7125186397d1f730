/*
 * Hosts a chart group in a dockable document window and connects it to a ChartingViewModel. The
 * chart group's requests for more data become viewmodel fetch calls, and its viewport changes are
 * copied into the viewmodel. Viewmodel changes to the warning and the last trade are marshalled
 * back onto the UI thread, where they restore the chart or update its last-trade marker.
 * Visibility and closing suspend or restore the chart, and mouse movement pauses the viewmodel's
 * background computing until the mouse has rested. RegisteringEvents must run once the DataContext
 * holds the viewmodel, or the property and strategy trade subscriptions never exist.
 */
namespace Markers.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Markers.View.Charting;
    using Markers.View.Charting.Core.Axes;
    using Markers.View.Charting.Core.Trading;
    using Markers.ViewModel;
    using System.Windows.Controls.Primitives;
    using Markers.Base;
    using Markers.View.Charting.Axes;
    using Markers.View.Charting.UserControls.Windows;
    using Markers.Compatibility.Charting;
    using Markers.Model;
    using Markers.View.Charting.UserControls.Controls;
    using Markers.Help;

    /// <summary>
    /// Interaction logic for ChartDocument.xaml
    /// </summary>
    public partial class ChartDocument : MarkersDocumentWindow
    {
        /// <summary>
        /// Raised by the context menu's strategy save option with the chart group's current
        /// strategy; the window itself stores nothing.
        /// </summary>
        public event EventHandler<StrategySaveRequestEventArgs> StrategySaveRequested;
        /// <summary>
        /// Re-raises the chart group's adapter restore errors with the same event args, with this
        /// window as sender.
        /// </summary>
        public event EventHandler<ChartGroupAdapterRestoreErrorEventArgs> ChartGroupAdapterRestoreError;
        public event EventHandler<StrategyTradeAddedEventArgs> StrategyTradeAdded;

        /// <summary>
        /// Set by the full constructor, by RegisteringEvents and lazily by
        /// ChartGroup_AdditionalDataRequested, each time from the DataContext. The viewport, mouse
        /// and cleanup handlers expect it to be set already.
        /// </summary>
        protected internal ChartingViewModel viewModel;

        /// <summary>
        /// Debounce timer for mouse movement. The first move starts it, each later move while it
        /// runs refreshes lastTriggered, and its tick stops it once no move has come for longer
        /// than its interval.
        /// </summary>
        System.Windows.Threading.DispatcherTimer mouseMoveTrigger = new System.Windows.Threading.DispatcherTimer();

        public ChartDocument()
        {
            InitializeComponent();
            Loaded += ChartDocument_Loaded;
            IsVisibleChanged += ChartDocument_IsVisibleChanged;
            Closed += ChartDocument_Closed;
            ChartGroup.AdditionalDataRequested += ChartGroup_AdditionalDataRequested;
            ChartGroup.Loaded += ChartGroup_Loaded;
            ChartGroup.ChartMouseMove += ChartGroup_ChartMouseMove;
            ChartGroup.MainAxisViewportChanged += ChartGroup_MainAxisViewportChanged;
            ChartGroup.RestoreComleted += ChartGroup_RestoreComleted;
            ChartGroup.AdapterRestoreError += ChartGroup_AdapterRestoreError;

            // 300 ms is both the tick period and the quiet time MoveTrigger_Tick requires before
            // background computing resumes.
            this.mouseMoveTrigger.Interval = new TimeSpan(0, 0, 0, 0, 300);
            this.mouseMoveTrigger.Tick += new EventHandler(this.MoveTrigger_Tick);

          
        }

        public ChartDocument(Divelements.SandDock.DockSite site) : this()
        {
            DockSite = site;
        }

        /// <summary>
        /// The persistency id becomes the window Guid. The old data count, planning area count and
        /// viewport size are handed to the chart group before the DataContext is set.
        /// </summary>
        public ChartDocument(Divelements.SandDock.DockSite site, ChartingViewModel vm)
            : this(site)
        {
            Guid = vm.PersistencyId;
            ChartGroup.OldDataCount = vm.OldDataCount;
            ChartGroup.SetOldViewportData(vm.PlanningAreaCount, vm.ViewportSize);
            this.DataContext = vm;
            viewModel = vm;
        }


        /// <summary>
        /// Restores the layout from the chart group's adapter at most once. It is skipped if this
        /// window or the chart group is already restored, or if the adapter has no main chart yet.
        /// The infopanel menu check mirrors whether the main chart's series badge is shown, and
        /// OnLayoutRestored is raised only when RestoreFromAdapter left the group restored.
        /// </summary>
        void ChartGroup_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsRestored && !ChartGroup.IsRestored && ChartGroup.Adapter.MainChart != null)
            {
                InfopanelMenuItem.IsChecked = !ChartGroup.Adapter.MainChart.IsSeriesBadgeCollapsed;
                ChartGroup.RestoreFromAdapter();
                if (ChartGroup.IsRestored)
                {
                    IsRestored = true;
                    OnLayoutRestored(true);
                }
            }
        }



        void ChartDocument_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the viewmodel from the DataContext and subscribes to its property changes and to
        /// the current strategy's trades. Nothing is subscribed while the DataContext is not a
        /// ChartingViewModel. A second call adds a second set of handlers.
        /// </summary>
        public void RegisteringEvents()
        {
            viewModel = DataContext as ChartingViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += viewModel_PropertyChanged;
                strategyControl.Strategy.TradeAdded += strategyControl_TradeAdded;
                // A strategy dropped onto the chart, or the empty one that replaces a deleted one, is
                // handed on the same way.
                System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Markers.View.Charting.ChartGroup.StrategyProperty, typeof(Markers.View.Charting.ChartGroup))
                    .AddValueChanged(ChartGroup, (s, e) => ChartGroup.Strategy.TradeAdded += strategyControl_TradeAdded);
            }
        }

        /// <summary>
        /// Drops the trade when no one subscribes or the server date is unknown. Otherwise it
        /// copies the trade's fields into StrategyTradeAddedEventArgs stamped with the server date.
        /// </summary>
        void strategyControl_TradeAdded(object sender, Charting.Core.Trading.TradeAddedEventArgs e)
        {
            if (StrategyTradeAdded != null)
            {
                if (Markers.Communication.CommunicationManager.Instance.ServerDate.HasValue)
                {
                    this.StrategyTradeAdded.Invoke(this, new StrategyTradeAddedEventArgs(e.TickerName, e.StrategyName, e.Interval, e.Status, e.SummaryItem, Markers.Communication.CommunicationManager.Instance.ServerDate.Value));
                }
            }
        }

        /// <summary>
        /// Only WarningMessage and LastTrade are handled; other property names are ignored.
        /// </summary>
        void viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WarningMessage")
            {
                // Any warning other than the empty string, null included, triggers a full chart
                // Restore. An empty warning leaves the chart as it is.
                if (viewModel.WarningMessage != string.Empty)
                {
                    // raised on the data store's worker, like LastTrade below
                    Dispatcher.Invoke(new Action(() => ChartGroup.Restore()));
                }
            }
            else if (e.PropertyName == "LastTrade")
            {
                // Dispatcher.Invoke blocks the raising thread until the panel update has run on
                // the UI thread.
                Dispatcher.Invoke(new Action(() =>
                    {
                        // A null last trade leaves the shown marker in place. Example: with 10.5
                        // at 09:00 shown, an incoming 10.5 at 09:01 replaces it, while an
                        // identical date and price keeps the existing object.
                        if (viewModel.LastTrade != null)
                        {
                            if (ChartGroup.MainChart.Panel.LastTrade != null)
                            {
                                // A trade that differs in date or in price replaces the shown one.
                                if (ChartGroup.MainChart.Panel.LastTrade.Date != viewModel.LastTrade.Date || ChartGroup.MainChart.Panel.LastTrade.Price != viewModel.LastTrade.Price)
                                {
                                    ChartGroup.MainChart.Panel.LastTrade = new StockTrade(viewModel.LastTrade.Price, viewModel.LastTrade.Date);
                                }
                            }
                            else
                            {
                                // A new StockTrade is built from price and date instead of sharing
                                // the viewmodel's object.
                                ChartGroup.MainChart.Panel.LastTrade = new StockTrade(viewModel.LastTrade.Price, viewModel.LastTrade.Date);
                            }
                        }
                    }));

            }
        }





        /// <summary>
        /// Closing only suspends the chart; the viewmodel is released separately through Cleanup.
        /// </summary>
        void ChartDocument_Closed(object sender, EventArgs e)
        {
            SuspendChart();
        }

        /// <summary>
        /// Becoming visible restores the chart and becoming hidden suspends it, so a chart in a
        /// hidden dock tab stays suspended until it is shown again.
        /// </summary>
        void ChartDocument_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                RestoreChart();
            }
            else
            {

                SuspendChart();
            }
        }

        /// <summary>
        /// Turns the chart's viewport-exceeded request into a viewmodel fetch, chosen by request
        /// type. The viewmodel is looked up here if RegisteringEvents has not run, and the request
        /// is dropped if there is still none. Amount passes skip, take and the first-load flag
        /// through unchanged.
        /// </summary>
        void ChartGroup_AdditionalDataRequested(object sender, ViewportExceededEventArgs e)
        {
            if (viewModel == null)
            {
                viewModel = DataContext as ChartingViewModel;
            }
            if (viewModel != null)
            {
                switch (e.Type)
                {
                    case ViewportExceededEventArgs.RequestType.Amount:
                        viewModel.GetAmount(e.Skip, e.Take, e.FristLoad);
                        break;
                    case ViewportExceededEventArgs.RequestType.DateRange:
                        // DateRange and StartDate rely on StartDate (and EndDate for DateRange)
                        // having a value. Otherwise .Value throws.
                        viewModel.GetRange(e.StartDate.Value, e.EndDate.Value);
                        break;
                    case ViewportExceededEventArgs.RequestType.StartDate:
                        viewModel.GetRange(e.StartDate.Value);
                        break;
                    // Any other request type is ignored.
                    default:
                        break;
                }
            }
        }

        void ChartGroup_AdapterRestoreError(object sender, ChartGroupAdapterRestoreErrorEventArgs e)
        {
            if (ChartGroupAdapterRestoreError != null)
            {
                this.ChartGroupAdapterRestoreError.Invoke(this, e);
            }
        }

        /// <summary>
        /// Marks the window restored when the chart group finishes restoring. ChartGroup_Loaded
        /// checks this flag so it does not run a second adapter restore.
        /// </summary>
        void ChartGroup_RestoreComleted(object sender, EventArgs e)
        {
            base.IsRestored = true;

        }

        /// <summary>
        /// Keeps the viewmodel's viewport bounds in step with the main axis.
        /// </summary>
        void ChartGroup_MainAxisViewportChanged(object sender, Charting.Core.Axes.ViewportChangedEventArgs e)
        {
            viewModel.ViewportMin = e.ViewportMin;
            viewModel.ViewportMax = e.ViewportMax;
        }

        /// <summary>
        /// Every option needs an active ticker; without one, an information box is shown and
        /// nothing else runs. The option comes from the clicked MenuItem's Tag, which must hold a
        /// ContextMenuOption or the cast throws.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            TickerItem item = ChartGroup.ActiveTicker;
            if (item == null)
            {
                MessageBox.Show("Az opciók nem elérhetőek, míg ki nem választott egy instrumentumot!", "Információ", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ContextMenuOption option = (ContextMenuOption)((MenuItem)sender).Tag;
            switch (option)
            {
                case ContextMenuOption.StrategySave:
                    if (this.StrategySaveRequested != null)
                    {
                        this.StrategySaveRequested(this, new StrategySaveRequestEventArgs(ChartGroup.Strategy));
                    }
                    break;
                case ContextMenuOption.StrategyDelete:
                    if (MessageBox.Show("Biztosan törli a beállított stratégiát?", "Stratégia törlése", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Deleting replaces the strategy with a fresh one, builds its indicators
                        // and series, then reinitialises the strategy control. The value-changed
                        // hook from RegisteringEvents subscribes the new strategy's trades.
                        ChartGroup.Strategy = new Strategy(ChartGroup);
                        ChartGroup.Strategy.CreateIndicatorsAndSeries();
                        this.strategyControl.StrategyInitialize();
                    }
                    break;
                case ContextMenuOption.Trades:
                    // The window opened for the ticker is connected to this chart's broadcaster.
                    // Listener viewmodels subscribe to it, an OffersViewModel has it assigned, and
                    // any other viewmodel is left unconnected.
                    MarkersViewModel viewmodel = ActivateContextMenuItem(item, option);
                    if (viewmodel is IListenerViewModel)
                    {
                        (viewmodel as IListenerViewModel).Subscribe(viewModel.Broadcaster);
                    }
                    else if (viewmodel is OffersViewModel)
                    {
                        (viewmodel as OffersViewModel).Broadcaster = viewModel.Broadcaster;
                    }
                    break;
                case ContextMenuOption.Offers:
                    // Same broadcaster wiring as the trades list.
                    MarkersViewModel vm = ActivateContextMenuItem(item, option);
                    if (vm is IListenerViewModel)
                    {
                        (vm as IListenerViewModel).Subscribe(viewModel.Broadcaster);
                    }
                    else if (vm is OffersViewModel)
                    {
                        (vm as OffersViewModel).Broadcaster = viewModel.Broadcaster;
                    }
                    break;
                case ContextMenuOption.ChartingPlanningArea:
                    PlanningAreaSettingsWindow planningAreaSettingsWindow = new PlanningAreaSettingsWindow();
                    planningAreaSettingsWindow.PlanningPercent = ChartGroup.MainAxisPlanningAreaSize;
                    planningAreaSettingsWindow.Owner = App.Current.MainWindow;
                    bool? result = planningAreaSettingsWindow.ShowDialog();
                    if (result.HasValue)
                    {
                        ChartGroup.MainAxisPlanningAreaSize = planningAreaSettingsWindow.PlanningPercent;
                    }
                    break;
                case ContextMenuOption.Screenshot:
                    if (ChartGroup != null)
                    {
                        System.Windows.Window sImgDialog = new SaveImageDialog(ChartGroup);
                        sImgDialog.Owner = App.Current.MainWindow;
                        sImgDialog.ShowDialog();
                    }
                    break;
                case ContextMenuOption.Print:
                    PrintHelper printHelper = new PrintHelper(ChartGroup);
                    printHelper.Print();
                    break;
                case ContextMenuOption.PrintPreView:
                    PrintHelper helper = new PrintHelper(this.ChartGroup);
                    helper.ShowPrintPreView();
                    break;
                case ContextMenuOption.AllChartDrawingDelete:
                    if (MessageBox.Show("Biztosan törlöni kívánja az összes rajzelemet?", "Figyelmeztetés", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        ChartGroup.DeleteAllChartDrawing();
                    }
                    break;
                case ContextMenuOption.Settings:
                    ChartSettingsWindow wnd = new ChartSettingsWindow(ChartGroup);
                    wnd.Owner = App.Current.MainWindow;
                    wnd.ShowDialog();
                    break;
                case ContextMenuOption.Infopanel:
                    // The infopanel item is checkable, and its new IsChecked state sets the badge
                    // visibility.
                    ChartGroup.SetSeriesBadgeVisible((sender as MenuItem).IsChecked);
                    break;
                default:
                    break;
            }

        }

        internal void SuspendChart()
        {
            ChartGroup.Suspend();
        }

        internal void RestoreChart()
        {
            ChartGroup.Restore();
        }


        /// <summary>
        /// Time of the latest mouse move seen while the debounce timer was running.
        /// </summary>
        DateTime lastTriggered;

        /// <summary>
        /// The first move of a burst suspends background computing and starts the timer; later
        /// moves only refresh lastTriggered.
        /// </summary>
        void ChartGroup_ChartMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseMoveTrigger.IsEnabled)
            {
                lastTriggered = DateTime.Now;
            }
            else
            {
                viewModel.SuspendBackgroundComputing();
                mouseMoveTrigger.IsEnabled = true;
            }
        }

        /// <summary>
        /// Ends the burst only when more than the interval has passed since the last recorded move.
        /// Example: with the last move at 1000 ms, a tick at 1200 ms sees 200 ms and keeps running,
        /// and a tick at 1500 ms sees 500 ms and stops. If no move came while the timer ran,
        /// lastTriggered is older, so the first tick ends it.
        /// </summary>
        void MoveTrigger_Tick(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(lastTriggered) > mouseMoveTrigger.Interval)
            {
                mouseMoveTrigger.IsEnabled = false;
                viewModel.RestoreBackgroundComputing();
            }
        }

        /// <summary>
        /// Each time the context menu opens or closes, the trades and offers items are hidden for
        /// currency instruments and shown otherwise, including when MarketItem is null.
        /// </summary>
        private void ContextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ContextMenu)
            {
                if (viewModel.MarketItem != null && viewModel.MarketItem.Type == InstrumentType.Currency)
                {
                    this.TradesListMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                    this.OffersBookMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.TradesListMenuItem.Visibility = System.Windows.Visibility.Visible;
                    this.OffersBookMenuItem.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

  

        /// <summary>
        /// Last real strategy tab the user selected, reselected when the expander opens again; the
        /// placeholder tab never replaces it.
        /// </summary>
        private TabItem selectedTab;

        /// <summary>
        /// Handles both expanding and collapsing. Collapsing shrinks the row to 20 px, hides the
        /// splitter, and adds and selects an empty placeholder tab tagged tmp. Expanding removes
        /// that placeholder if it is the last tab, reselects the remembered tab, and restores a 300
        /// px row with a 150 px minimum.
        /// </summary>
        private void strategyExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            int row = Grid.GetRow(strategyExpander);
            RowDefinition rowDef = this.expanderGrid.RowDefinitions[row];

            if (strategyExpander.IsExpanded)
            {
                TabItem tmp = (TabItem)strategyControl.TabControl.Items[strategyControl.TabControl.Items.Count - 1];
                if ((string)tmp.Tag == "tmp")
                {
                    strategyControl.TabControl.Items.Remove(tmp);
                }
                if (selectedTab != null)
                {
                    strategyControl.TabControl.SelectedItem = selectedTab;
                }
                strategySplitter.Visibility = Visibility.Visible;
                rowDef.Height = new GridLength(300);
                rowDef.MinHeight = 150;


            }
            else
            {
                // The minimum is cleared because a 150 px MinHeight would keep the row from
                // shrinking to 20 px.
                rowDef.MinHeight = 0;
                rowDef.Height = new GridLength(20);
                strategySplitter.Visibility = Visibility.Collapsed;
                TabItem tmp = new TabItem() { Tag = "tmp" };
                strategyControl.TabControl.Items.Add(tmp);
                strategyControl.TabControl.SelectedItem = tmp;
            }


        }

        /// <summary>
        /// Remembers the newly selected tab unless it is the placeholder, then repositions the help
        /// adorners.
        /// </summary>
        private void strategyControl_TabControlSelectionChanged(object sender, SelectionTabChangedEventArgs e)
        {
            if (e.NewSelectedTabItem != null)
            {
                if ((string)e.NewSelectedTabItem.Tag != "tmp")
                {
                    selectedTab = e.NewSelectedTabItem;
                }
            }
            BuiltInHelpManager.Instance.UpdateAdornerPositions();
        }

        private void strategySplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Layout is updated first so the adorners are placed against the row size the drag
            // produced.
            this.UpdateLayout();
            BuiltInHelpManager.Instance.UpdateAdornerPositions();
        }

    

        private void strategyControl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            BuiltInHelpManager.Instance.UpdateAdornerPositions();
        }

        /// <summary>
        /// Hands cleanup to the viewmodel, which must already be set.
        /// </summary>
        internal void Cleanup()
        {
            this.viewModel.Cleanup();
        }
    }
}
