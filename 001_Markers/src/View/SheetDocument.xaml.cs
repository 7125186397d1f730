/*
 * Hosts a worksheet as a docked document whose nested dock site, contentDocker, holds chart,
 * offers, trades, summary, top/worst-10 summary and RSS document windows, each backed by a view
 * model registered with the WorksheetViewModel under a shared Guid. The Add* methods create a
 * child window, give the window and its view model the same new Guid, register the view model,
 * hook closing and open the window. On load, a cached layout for this sheet's Guid is applied
 * through SetLayout, while Docker_LoadWindow rebuilds each child window from the view model with
 * the matching Guid. GetLayout does the reverse: it returns the docker layout plus XML-serialized
 * persistency adapters keyed by Guid. The tab-rename controls are looked up in the docking
 * library's generated tab elements after load and after every docking operation, and chart
 * strategy events are re-raised from the sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;

using Markers.ViewModel;
using Markers.Extensions;

using Divelements.SandDock;
using Markers.ViewModel.Infrastructure.Resources;
using System.ComponentModel;
using System.Xml.Serialization;
using Markers.View.Charting;
using Markers.View.Charting.UserControls;
using Markers.Model;
using Markers.Model.Infrastructure;


namespace Markers.View
{
    /// <summary>
    /// Interaction logic for SheetDocument.xaml
    /// </summary>
    public partial class SheetDocument: DocumentWindow
    {
        /// <summary>
        /// Part names that InitRenamer searches for in the generated tab elements.
        /// RENAMER_TITLE_NAME finds the title shown while the tab is not selected.
        /// </summary>
        protected const string RENAMER_EDITBOX_NAME = "PART_LabelEditbox";
        protected const string RENAMER_TITLE_SELECTED_NAME = "PART_LabelSelected";
        protected const string RENAMER_BUTTON_NAME = "PART_RenameButton";
        protected const string RENAMER_TITLE_NAME = "Label";

        // Renamer is needed because of dynamicly generated sandock GUI elements
        protected System.Windows.Controls.TextBox renamerTb;
        /// <summary>
        /// Title blocks for the selected and unselected tab states. TabRenamer_Click collapses both
        /// while the edit box is shown and restores the one matching IsSelected afterwards.
        /// </summary>
        protected System.Windows.Controls.TextBlock selectedTextBlock;
        protected System.Windows.Controls.TextBlock unselectedTextBlock;
        /// <summary>
        /// Toggles between showing the title and editing it. TabRenamer_Click is wired to its Click
        /// event.
        /// </summary>
        protected System.Windows.Controls.Button renamerButton;

        /// <summary>
        /// Becomes true only after both the button and the edit box were found and their handlers
        /// attached. This stops InitRenamer from subscribing twice, and ResetRenamer clears it.
        /// </summary>
        protected bool isRenamerInitialized = false;

        /// <summary>
        /// Lazily casts DataContext to the worksheet view model. If the cast fails, the field stays
        /// null and the cast is tried again on the next access.
        /// </summary>
        protected Markers.ViewModel.WorksheetViewModel ViewModel
        {
            get
            {
                if (null == this.viewModel)
                {
                    this.viewModel = this.DataContext as WorksheetViewModel;
                }
                return this.viewModel;
            }
        }
        /// <summary>
        /// Also assigned directly by the view-model constructor, Loaded and DataContextChanged.
        /// Docker_LoadWindow, TabRenamer_Click and Document_Closing read this field, not the
        /// ViewModel property.
        /// </summary>
        internal WorksheetViewModel viewModel = null;

        /// <summary>
        /// Raised with the failing ChartDocument as sender and empty EventArgs, both from SetLayout
        /// and when a chart reports a restore error itself.
        /// </summary>
        public event EventHandler<EventArgs> ChartGroupAdapterRestoreError;
        public event EventHandler<StrategySaveRequestEventArgs> ChartStrategySaveRequested;
        public event EventHandler<StrategyTradeAddedEventArgs> StrategyTradeAdded;

        /// <summary>
        /// Persisted layout strings keyed by Guid. The view-model constructor replaces this default
        /// instance with the caller's cache, so Loaded and SetLayout read layouts from that shared
        /// object.
        /// </summary>
        protected PendingLayoutItemCache pendingLayout = new PendingLayoutItemCache();

        public SheetDocument()
        {
            InitializeComponent();

            this.Tag = "Sheet";

            Loaded += SheetDocument_Loaded;
            Unloaded += SheetDocument_Unloaded;
            DataContextChanged += SheetDocument_DataContextChanged;
            CloseMethod = WindowCloseMethod.CloseOnly;
        }

        public SheetDocument(DockSite site)
            : this()
        {
            this.DockSite = site;
        }

        public SheetDocument(DockSite site, Guid id)
            : this(site)
        {
            this.Guid = id;
        }

        /// <summary>
        /// The window Guid is taken from vm.PersistencyId, so the TryGetPendingLayout(this.Guid)
        /// lookup in Loaded finds this sheet's stored layout.
        /// </summary>
        public SheetDocument(DockSite site, WorksheetViewModel vm, ref PendingLayoutItemCache persistedLayoutCache)
            : this(site)
        {
            this.DataContext = vm;
            this.viewModel = vm;
            this.Guid = vm.PersistencyId;
            this.pendingLayout = persistedLayoutCache;
        }

        /// <summary>
        /// Restores the stored layout first and only then binds the renamer, because the renamer
        /// searches the tab elements that exist once the window is placed.
        /// </summary>
        void SheetDocument_Loaded(object sender, RoutedEventArgs e)
        {
            this.viewModel = this.DataContext as WorksheetViewModel;
            
            // A non-empty result means a layout was stored for this sheet. An empty result leaves
            // the docker as it is.
            var persistedLayout = this.pendingLayout.TryGetPendingLayout(this.Guid);

            if (persistedLayout != string.Empty)
            {
                // LoadWindow must be hooked before SetLayout, because while applying the layout
                // the docker asks this handler to build each child window by its Guid.
                contentDocker.LoadWindow += Docker_LoadWindow;
                SetLayout(persistedLayout);
                contentDocker.ActivatePrimaryDocument();
            }
            
            this.DockSite.DockingStopped += DockSite_DockingStopped; // Unsibscribe is needed

            // Skipped if the renamer is already bound; otherwise the tab parts are located from
            // this.Parent.
            InitRenamer();

            // When the dock site itself unloads, the DockingStopped subscription is removed even
            // if this document's own Unloaded never runs.
            this.DockSite.Unloaded += DockSite_Unloaded;
        }

        void DockSite_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DockSite.DockingStopped -= DockSite_DockingStopped; // Make UI elements disposable (garbage collection good employee)
        }

        /// <summary>
        /// ResetRenamer runs on unload, so an edit still open in the rename box is committed before
        /// the references are dropped.
        /// </summary>
        void SheetDocument_Unloaded(object sender, RoutedEventArgs e)
        {
            if (null != this.DockSite)
            {
                this.DockSite.DockingStopped -= DockSite_DockingStopped; // Make UI elements disposable (garbage collection good employee)
            }
            
            ResetRenamer();
        }

        /// <summary>
        /// Reacts only to docking on this sheet's own dock site. The tab elements can be rebuilt by
        /// docking, so the renamer is dropped and bound again to the current ones.
        /// </summary>
        void DockSite_DockingStopped(object sender, EventArgs e)
        {
            if (sender == this.DockSite)
            {
                this.ResetRenamer();
                this.InitRenamer();
                this.DockSite.ActivatePrimaryDocument(); // Contens of a PrimaryDocument occasionally can be corrupted after dockings - could be a sandock bug
            }
        }

        /// <summary>
        /// If the edit box is visible, this is the last active window and the text is not empty,
        /// the rename is committed through TabRenamer_Click, which also switches the tab back to
        /// title display. Then the handlers are detached and every reference is nulled, so the next
        /// InitRenamer looks all parts up afresh.
        /// </summary>
        protected void ResetRenamer()
        {
            if (null != this.renamerTb)
            {
                if ((this.renamerTb.Visibility == Visibility.Visible) && this.IsLastActiveWindow && !(string.IsNullOrEmpty(this.renamerTb.Text)))
                    this.TabRenamer_Click(null, new RoutedEventArgs()); // Renaming the tab before destroying  

                this.renamerTb.KeyDown -= TabRenamer_KeyDown;
                this.renamerTb = null;
            }
            if (null != this.renamerButton)
            {
                this.renamerButton.Click -= TabRenamer_Click;
                this.renamerButton = null;
            }
            if(null != this.selectedTextBlock)
            {
                this.selectedTextBlock = null;                
            }
            if(null != this.unselectedTextBlock)
            {
                this.unselectedTextBlock = null;
            }

            this.isRenamerInitialized = false;
        }

        /// <summary>
        /// Searches from the parent for each part by name, filtered by the current TabText, so that
        /// the parts of this sheet's tab are picked and not those of another sheet using the same
        /// template. Found parts are kept across calls. If the button or the edit box is missing,
        /// the flag stays false and a later call retries.
        /// </summary>
        protected void InitRenamer()
        {
            if (this.isRenamerInitialized)
                return;

            DependencyObject root = this.Parent;

            string escapedSheetName = this.TabText;

            if (null == this.renamerTb)
                this.renamerTb = root.TryFindChild<System.Windows.Controls.TextBox>(RENAMER_EDITBOX_NAME, escapedSheetName);

            if (null == this.selectedTextBlock)
                this.selectedTextBlock = root.TryFindChild<System.Windows.Controls.TextBlock>(RENAMER_TITLE_SELECTED_NAME, escapedSheetName);

            if (null == this.unselectedTextBlock)
                this.unselectedTextBlock = root.TryFindChild<System.Windows.Controls.TextBlock>(RENAMER_TITLE_NAME, escapedSheetName);

            if (null == this.renamerButton)
                this.renamerButton = root.TryFindChild<System.Windows.Controls.Button>(RENAMER_BUTTON_NAME, escapedSheetName);

            if (null != this.renamerButton && null != this.renamerTb)
            {
                this.renamerButton.Click += TabRenamer_Click;    // Unsibscribe is needed
                this.renamerTb.KeyDown += TabRenamer_KeyDown;    // Unsibscribe is needed
                this.isRenamerInitialized = true;
            }
        }

        /// <summary>
        /// Enter in the edit box acts like pressing the rename button, which commits the edit when
        /// the box is open.
        /// </summary>
        void TabRenamer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.TabRenamer_Click(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// First press: the edit box is collapsed, so both titles are hidden and the box is shown.
        /// Second press: the title for the current selection state reappears, the box collapses and
        /// its text is written to the view model's Title. For example, typing "EUR" and pressing
        /// Enter sets Title to "EUR".
        /// </summary>
        void TabRenamer_Click(object sender, RoutedEventArgs e)
        {
            if(this.renamerTb.Visibility == Visibility.Collapsed)
            {
                this.unselectedTextBlock.Visibility = Visibility.Collapsed;
                this.selectedTextBlock.Visibility = Visibility.Collapsed;
                this.renamerTb.Visibility = Visibility.Visible;
            }
            else
            {
                if(this.IsSelected)
                {
                    this.selectedTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    this.unselectedTextBlock.Visibility = Visibility.Visible;
                }
                
                this.renamerTb.Visibility = Visibility.Collapsed;

                // viewModel change here
                this.viewModel.Title = this.renamerTb.Text; // Renaming the viewModel & Tab Header
            }
        }

        /// <summary>
        /// Called by contentDocker for each window stored in the layout. It fetches the content
        /// view model with the window's Guid from the worksheet and wraps it in the matching
        /// document type. If no view model is found, or its type matches no branch, e.Window is not
        /// set here. Restored charts get the same strategy event forwarding as charts created by
        /// AddChart.
        /// </summary>
        void Docker_LoadWindow(object sender, LoadWindowEventArgs e)
        {
            var persistedViewModel = this.viewModel.TryGetContentViewModel(e.Guid);
            if (null != persistedViewModel)
            {
                if (persistedViewModel is ChartingViewModel)
                {
                    ChartingViewModel workingViewModel = persistedViewModel as ChartingViewModel;
                    ChartDocument doc = new ChartDocument(
                                                contentDocker,
                                                workingViewModel
                                            );
                    doc.StrategySaveRequested += Chart_StrategySaveRequested;
                    doc.StrategyTradeAdded += Chart_StrategyTradeAdded;
                    
                    e.Window = doc;
                }
                else if (persistedViewModel is OffersViewModel)
                {
                    OffersViewModel workingViewModel = persistedViewModel as OffersViewModel;
                    OffersDocument doc = new OffersDocument(
                                                contentDocker,
                                                workingViewModel
                                            );

                    e.Window = doc;
                }
                else if (persistedViewModel is TradesViewModel)
                {
                    TradesViewModel workingViewModel = persistedViewModel as TradesViewModel;
                    TradesDocument doc = new TradesDocument(
                                                contentDocker,
                                                workingViewModel
                                            );

                    e.Window = doc;
                }
                else if (persistedViewModel is SummaryViewModel)
                {
                    SummaryViewModel workingViewModel = persistedViewModel as SummaryViewModel;
                    SummaryDocument doc = new SummaryDocument(
                                                contentDocker,
                                                workingViewModel
                                            );
                    
                    e.Window = doc;
                }
                else if (persistedViewModel is SummaryTop10ViewModel)
                {
                    SummaryTop10ViewModel workingViewModel = persistedViewModel as SummaryTop10ViewModel;
                    SummaryTop10Document doc = new SummaryTop10Document(
                                                contentDocker,
                                                workingViewModel
                                            );

                    e.Window = doc;
                }
                else if (persistedViewModel is SummaryWorst10ViewModel)
                {
                    SummaryWorst10ViewModel workingViewModel = persistedViewModel as SummaryWorst10ViewModel;
                    SummaryWorst10Document doc = new SummaryWorst10Document(
                                                contentDocker,
                                                workingViewModel
                                            );

                    e.Window = doc;
                }
                else if (persistedViewModel is RssReaderViewModel)
                {
                    RssReaderViewModel workingViewModel = persistedViewModel as RssReaderViewModel;
                    RssFeedDocument doc = new RssFeedDocument(
                                                contentDocker,
                                                workingViewModel
                                            );

                    e.Window = doc;
                }

                // Restored windows get the same close confirmation and worksheet cleanup as
                // windows created through the Add* methods.
                if (null != e.Window)
                {
                    e.Window.Closing += Document_Closing;
                }
            }
        }
        
        /// <summary>
        /// Updates the cached view model only when the new DataContext is a WorksheetViewModel; any
        /// other value leaves the previous reference in place.
        /// </summary>
        void SheetDocument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is WorksheetViewModel)
            {
                 this.viewModel = this.DataContext as WorksheetViewModel;
            }
        }

        /// <summary>
        /// Creates a chart window. A ticker, if given, is set after IsLoadTreeView, as the inline
        /// note requires. The window and its view model share one new Guid, which Document_Closing
        /// later uses to remove the view model. Event registration happens before Open, and
        /// Chart_Loaded finishes the chart group setup once the window loads.
        /// </summary>
        public ChartingViewModel AddChart(Compatibility.Charting.TickerItem ticker = null)
        {
            ChartDocument doc = new ChartDocument(contentDocker);
            var viewModel = doc.DataContext as ChartingViewModel;

            if (null != ticker)
            {
                doc.ChartGroup.IsLoadTreeView = true; // Do not move! It will execute SetNewChartGroup!
                viewModel.MarketItem = ticker;
            }

            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;
            
            this.ViewModel.AddCharting(viewModel);
            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close

            doc.Loaded += Chart_Loaded;
            doc.StrategySaveRequested += Chart_StrategySaveRequested;
            doc.StrategyTradeAdded += Chart_StrategyTradeAdded;
            doc.RegisteringEvents();

            doc.Open();
            
            return viewModel;
        }

        /// <summary>
        /// Re-raised with the sheet as sender and new args carrying the same strategy, so listeners
        /// see which sheet the request came from.
        /// </summary>
        void Chart_StrategySaveRequested(object sender, StrategySaveRequestEventArgs e)
        {
            if (this.ChartStrategySaveRequested != null)
            {
                this.ChartStrategySaveRequested(this, new StrategySaveRequestEventArgs(e.Strategy));
            }
        }

        /// <summary>
        /// Forwards the chart's own args unchanged, with the sheet as sender.
        /// </summary>
        void Chart_StrategyTradeAdded(object sender, StrategyTradeAddedEventArgs e)
        {
            if (this.StrategyTradeAdded != null)
            {
                this.StrategyTradeAdded(this, e);
            }
        }

        /// <summary>
        /// Runs once per chart: it builds the chart group and then unsubscribes, so later Loaded
        /// events, for example after re-docking, do not call SetNewChartGroup again.
        /// </summary>
        void Chart_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ChartDocument).ChartGroup.SetNewChartGroup();
            (sender as ChartDocument).Loaded -= Chart_Loaded;
        }

        /// <summary>
        /// Same create, link-Guid, register, hook-close and open sequence as AddChart, with no
        /// ticker and no extra events.
        /// </summary>
        public SummaryViewModel AddSummaryList()
        {
            SummaryDocument doc = new SummaryDocument(contentDocker);
            var viewModel = doc.DataContext as SummaryViewModel;

            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;
            
            this.ViewModel.AddSummary(viewModel);
            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close

            doc.Open();

            return viewModel;
        }

        /// <summary>
        /// Same pattern as AddSummaryList, registered through AddSummaryTop10.
        /// </summary>
        public SummaryTop10ViewModel AddSummaryTop10List()
        {
            SummaryTop10Document doc = new SummaryTop10Document(contentDocker);
            var viewModel = doc.DataContext as SummaryTop10ViewModel;

            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;

            this.ViewModel.AddSummaryTop10(viewModel);
            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close

            doc.Open();

            return viewModel;
        }

        /// <summary>
        /// Same pattern as AddSummaryList, registered through AddSummaryWorst10.
        /// </summary>
        public SummaryWorst10ViewModel AddSummaryWorst10List()
        {
            SummaryWorst10Document doc = new SummaryWorst10Document(contentDocker);
            var viewModel = doc.DataContext as SummaryWorst10ViewModel;

            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;

            this.ViewModel.AddSummaryWorst10(viewModel);
            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close

            doc.Open();

            return viewModel;
        }
        
        /// <summary>
        /// A ticker, if given, becomes the offers view model's MarketItem; otherwise the view model
        /// keeps its initial market item.
        /// </summary>
        public OffersViewModel AddOffersList(Compatibility.Charting.TickerItem ticker = null)
        {
            OffersDocument doc = new OffersDocument(contentDocker);
            var viewModel = doc.DataContext as OffersViewModel;

            if (null != ticker)
            {
                viewModel.MarketItem = ticker;
            }

            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close
            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;
            
            this.ViewModel.AddOffers(viewModel);

            doc.Open();

            return viewModel;
        }

        /// <summary>
        /// Unlike charts and offers, a ticker here is added to the view model's Filter collection
        /// rather than set as a single market item.
        /// </summary>
        public TradesViewModel AddTradesList(Compatibility.Charting.TickerItem ticker = null)
        {
            TradesDocument doc = new TradesDocument(contentDocker);
            var viewModel = doc.DataContext as TradesViewModel;

            if (null != ticker)
            {
                viewModel.Filter.Add(ticker);
            }

            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close
            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;

            this.ViewModel.AddTrades(viewModel);

            doc.Open();

            return viewModel;
        }

        /// <summary>
        /// Same pattern as the summary lists, registered through AddRSS.
        /// </summary>
        public RssReaderViewModel AddRSSReader()
        {
            RssFeedDocument doc = new RssFeedDocument(contentDocker);
            var viewModel = doc.DataContext as RssReaderViewModel;


            doc.Closing += Document_Closing; // No need to unsibscribe since the event terminates with close
            doc.Guid = System.Guid.NewGuid();
            viewModel.PersistencyId = doc.Guid;
            
            this.ViewModel.AddRSS(viewModel);

            doc.Open();

            return viewModel;
        }

        /// <summary>
        /// Asks for confirmation using the child's title and the sheet's title. On No, the close is
        /// cancelled and the handler stays attached, so the next attempt asks again. On Yes, the
        /// handler is detached, listener view models are unsubscribed, and the view model is
        /// removed from the worksheet by the window's Guid, which equals its PersistencyId.
        /// </summary>
        void Document_Closing(object sender, CancelEventArgs e)
        {
            DocumentWindow docWin = sender as DocumentWindow;

            if (MessageBox.Show(
                String.Format(
                    UIMessages.DocumentContentClosingWarningText,
                    docWin.Title,
                    this.Title),
                String.Format(
                    UIMessages.WorksheetClosingWarningHeader,
                    docWin.Title),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }

            // Detached before cleanup so that the handler cannot prompt a second time for the same
            // window.
            docWin.Closing -= Document_Closing;
            if (docWin.DataContext is IListenerViewModel)
            {
                (docWin.DataContext as IListenerViewModel).Unsubscribe();
            }

            // Charts run Cleanup before their view model is removed from the worksheet. The other
            // types only need the removal.
            if (docWin is ChartDocument)
            {
                (docWin as ChartDocument).Cleanup();
                viewModel.RemoveCharting(docWin.Guid);
            }
            else if (docWin is TradesDocument)
            {
                viewModel.RemoveTrades(docWin.Guid);
            }
            else if (docWin is OffersDocument)
            {
                viewModel.RemoveOffers(docWin.Guid);
            }
            else if (docWin is SummaryDocument)
            {
                viewModel.RemoveSummary(docWin.Guid);
            }
            else if (docWin is SummaryTop10Document)
            {
                viewModel.RemoveSummaryTop10(docWin.Guid);
            }
            else if (docWin is SummaryWorst10Document)
            {
                viewModel.RemoveSummaryWorst10(docWin.Guid);
            }
            else if (docWin is RssFeedDocument)
            {
                viewModel.RemoveRSS(docWin.Guid);
            }
            
        }
        
        /// <summary>
        /// The first entry maps this sheet's Guid to the docker layout. Each chart, summary, trades
        /// and offers window then adds its Guid mapped to its adapter serialized as XML. Windows of
        /// other types are described only by the docker layout. Because Dictionary.Add is used, a
        /// repeated Guid throws ArgumentException.
        /// </summary>
        public Dictionary<Guid, string> GetLayout()
        {
            var layout = new Dictionary<Guid, string>();
            layout.Add(this.Guid, this.contentDocker.GetLayout(true));

            var charts = this.contentDocker.GetAllWindows().Where(w => w is ChartDocument);
            var trades = this.contentDocker.GetAllWindows().Where(w => w is TradesDocument);
            var offers = this.contentDocker.GetAllWindows().Where(w => w is OffersDocument);
            var summaries = this.contentDocker.GetAllWindows().Where(w => w is SummaryDocument);

            XmlWriterSettings ws = new XmlWriterSettings();
            ws.OmitXmlDeclaration = false;
            ws.Encoding = Encoding.UTF8;
            ws.Indent = false;
            ws.NewLineHandling = NewLineHandling.Replace;

            // One serializer per adapter type is built once and reused for every window of that
            // type.
            XmlSerializer chartAdapterSerializer = new XmlSerializer(typeof(Charting.ChartGroup.PersistencyAdapter));

            foreach (ChartDocument chart in charts)
            {

                // IsRestored is false for charts whose adapter SetLayout loaded, so their state is
                // first rebuilt from that adapter, with a clean first if a restore error was
                // flagged. If this throws, the chart gets a fresh adapter, is marked restored,
                // restores from it and the reset is logged.
                if (!chart.IsRestored)
                {
                    try
                    {
                        if (chart.ChartGroup.IsRestoreError)
                        {
                            chart.ChartGroup.ChartGroupClean();
                        }
                        chart.ChartGroup.RestoreFromAdapter(true);
                    }
                    catch (Exception)
                    {
                        chart.ChartGroup.Adapter = chart.ChartGroup.CreateAdapter();
                        chart.IsRestored = true;
                        chart.ChartGroup.Restore();

                        chart.ChartGroup.SetIsRestored();
                        if (null != chart.ChartGroup.ActiveTicker)
                            Logger.Instance.Log(string.Format("{0}, {1}: Adapter helyreállítva.", chart.ChartGroup.ActiveTicker.TickerName, chart.ChartGroup.CurrentInterval));
                        else
                            Logger.Instance.Log("A charthoz nem tartozik instrumentum: Adapter helyreállítva.");

                    }
                }
                
                // Runs for every chart, restored or not, so the serialized adapter reflects the
                // chart's current state.
                chart.ChartGroup.UpdateAdapter();

                StringBuilder layoutString = new StringBuilder();
                using (XmlWriter xw = XmlWriter.Create(layoutString, ws))
                {
                    chartAdapterSerializer.Serialize(xw, chart.ChartGroup.Adapter);
                }
                
                layout.Add(chart.Guid, layoutString.ToString());
            }

            XmlSerializer summaryAdapterSerializer = new XmlSerializer(typeof(SummaryViewModel.PersistencyAdapter));
            
            // If UpdateAdapter throws, the summary gets an empty adapter and is updated again.
            // That second call is not guarded, so an exception there leaves GetLayout.
            foreach (SummaryDocument summary in summaries)
            {
                try
                {
                    summary.viewModel.UpdateAdapter();
                }
                catch (Exception)
                {
                    summary.viewModel.Adapter = new SummaryViewModel.PersistencyAdapter();
                    summary.IsRestored = true;
                    summary.viewModel.UpdateAdapter();
                    Logger.Instance.Log(string.Format("{0}: Adapter helyreállítva.", "Összesítőtábla"));
                }

                StringBuilder layoutString = new StringBuilder();
                using (XmlWriter xw = XmlWriter.Create(layoutString, ws))
                {
                    summaryAdapterSerializer.Serialize(xw, summary.viewModel.Adapter);
                }

                layout.Add(summary.Guid, layoutString.ToString());
            }

            // Trades windows use the same fallback as summaries, with the FilterableViewModel
            // adapter type.
            XmlSerializer tradesAdapterSerializer = new XmlSerializer(typeof(FilterableViewModel.PersistencyAdapter));

            foreach (TradesDocument tradesDoc in trades)
            {
                try
                {
                    tradesDoc.viewModel.UpdateAdapter();
                }
                catch (Exception)
                {
                    tradesDoc.viewModel.Adapter = new FilterableViewModel.PersistencyAdapter();
                    tradesDoc.IsRestored = true;
                    tradesDoc.viewModel.UpdateAdapter();
                    Logger.Instance.Log(string.Format("{0}: Adapter helyreállítva.", "Kötéslista"));
                }

                StringBuilder layoutString = new StringBuilder();
                using (XmlWriter xw = XmlWriter.Create(layoutString, ws))
                {
                    tradesAdapterSerializer.Serialize(xw, tradesDoc.viewModel.Adapter);
                }

                layout.Add(tradesDoc.Guid, layoutString.ToString());
            }

            XmlSerializer offersAdapterSerializer = new XmlSerializer(typeof(PerItemViewModel.PersistencyAdapter));

            // Same fallback as the trades windows, but the reset is not logged.
            foreach (OffersDocument offersDoc in offers)
            {

                try
                {
                    offersDoc.viewModel.UpdateAdapter();
                }
                catch (Exception)
                {
                    offersDoc.viewModel.Adapter = new PerItemViewModel.PersistencyAdapter();
                    offersDoc.IsRestored = true;
                    offersDoc.viewModel.UpdateAdapter();
                }

                StringBuilder layoutString = new StringBuilder();
                using (XmlWriter xw = XmlWriter.Create(layoutString, ws))
                {
                    offersAdapterSerializer.Serialize(xw, offersDoc.viewModel.Adapter);
                }

                layout.Add(offersDoc.Guid, layoutString.ToString());
            }

            return layout;
        }

        /// <summary>
        /// Applies the base layout, which triggers Docker_LoadWindow while it is subscribed. Each
        /// chart then gets its adapter from the cached XML. If deserializing fails, the XML is
        /// repaired once through GetIsError and retried. A chart that fails both times is logged,
        /// reported through ChartGroupAdapterRestoreError and skipped. Every other chart ends with
        /// IsRestored false, so GetLayout rebuilds it from its adapter.
        /// </summary>
        public void SetLayout(string baseLayout)
        {
            this.contentDocker.SetLayout(baseLayout);

            var charts = this.contentDocker.GetAllWindows().Where(w => w is ChartDocument);

            XmlSerializer chartAdapterSerializer = new XmlSerializer(typeof(Charting.ChartGroup.PersistencyAdapter));

            foreach (DockableWindow win in charts)
            {
                ChartDocument chart = win as ChartDocument;

                // Lets a chart report its own restore failure; that handler unsubscribes itself
                // when it fires.
                chart.ChartGroupAdapterRestoreError += chart_ChartGroupAdapterRestoreError;

                var pendingLayout = this.pendingLayout.TryGetPendingLayout(chart.Guid);

                try
                {
                    using (StringReader sr = new StringReader(pendingLayout))
                    {
                        // An empty stored string skips deserialization, so the chart keeps its
                        // current adapter but is still marked not restored below.
                        if (pendingLayout.Length > 0)
                        {
                            InitializeChartDoc(chart, chartAdapterSerializer, sr);
                        }
                    }
                }
                catch (Exception)
                {
                    // Conversion #1.: Correct not supported icon and line types
                    try
                    {
                        bool isError = false;
                        List<string> emends = new List<string>();
                        XmlDocument doc = new XmlDocument();
                        // If the stored text is not well-formed XML, this throws and the inner
                        // catch reports the chart.
                        doc.LoadXml(pendingLayout);
                        if (null != doc.DocumentElement)
                        {
                            // Two separate ifs, not a short-circuit test, so elements of both tag
                            // names are always repaired even when the first already found errors.
                            if (GetIsError(doc, emends, "X")) isError = true;
                            if (GetIsError(doc, emends, "Min")) isError = true;
                        }

                        // The repaired document is written back to a string and deserialized with
                        // the same helper.
                        pendingLayout = doc.InnerXml;
                        using (StringReader sr = new StringReader(pendingLayout))
                        {
                            if (pendingLayout.Length > 0)
                            {
                                InitializeChartDoc(chart, chartAdapterSerializer, sr);
                            }
                        }

                        // Logs one line per corrected value, only if at least one value needed
                        // repair.
                        if (isError)
                        {
                            foreach (string emend in emends)
                            {
                                Logger.Instance.Log(String.Format("{0} Dátumadat javítva: {1}",
                                            ModelResources.Logger_Group_Cloud,
                                            emend), Logger.LogType.Information);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string stackTrace = "StackTrace=null";
                        if (e.StackTrace != null)
                        {
                            stackTrace = e.StackTrace;
                        }
                        // The message logged below includes the inner exception's message when
                        // there is one; the technical log also gets the stack trace and the raw
                        // XML.
                        string innerMessage = e.InnerException != null ? e.InnerException.Message : string.Empty;
                        Logger.Instance.LogTechnicalDetails("Hiba a ChartGroupAdapter helyreállításakor. " + e.Message + Environment.NewLine + innerMessage + Environment.NewLine + stackTrace + Environment.NewLine + pendingLayout);
                        Logger.Instance.Log("Hiba a ChartGroupAdapter helyreállításakor. " + e.Message + Environment.NewLine + innerMessage);

                        this.OnChartGroupAdapterRestoreError(chart);
                        // Skips the IsRestored reset, so a failed chart is not rebuilt from its
                        // adapter by GetLayout.
                        continue;
                    }
                }

                // Marks the chart as loaded from stored data but not yet rebuilt; the rebuild
                // happens in GetLayout.
                chart.IsRestored = false;
            }
        }

        /// <summary>
        ///  Helper function, which deserializes the stringreader into a ChartDocument's ChartGroupAdapter.
        /// </summary>
        private static void InitializeChartDoc(ChartDocument chart, XmlSerializer serializer, StringReader sr)
        {
            // The order matters: the adapter is set before events are registered and before the
            // strategy is rebuilt from it. XmlSerializer reports malformed input as
            // InvalidOperationException, which reaches the callers' catch blocks.
            chart.ChartGroup.Adapter = (Charting.ChartGroup.PersistencyAdapter)serializer.Deserialize(sr);

            chart.RegisteringEvents();
            chart.ChartGroup.RestoreStrategyFromAdapter();
        }

        /// <summary>
        /// Each element with the given tag whose text DateTime.TryParse rejects is logged and cut
        /// to the text before its first space. For example, "2014-03-01 abc" fails to parse and
        /// becomes "2014-03-01". The shortened value is not parsed again, and text without a space
        /// stays as it was but still counts as an error. Returns true if any element was changed.
        /// </summary>
        private bool GetIsError(XmlDocument doc, List<string> emends, string tagName)
        {
            bool isError = false;
            foreach (XmlNode xmlNode in doc.GetElementsByTagName(tagName))
            {
                DateTime res;
                if (!DateTime.TryParse(xmlNode.InnerText, out res))
                {
                    isError = true;
                    Logger.Instance.Log(String.Format("{0} Hibás dátumadat: {1}",
                                ModelResources.Logger_Group_Cloud,
                                xmlNode.InnerText), Logger.LogType.Error);
                    // Splits on a single space; element 0 is the text before the first space, or
                    // the whole text if it has none.
                    string[] xmlNoteSplits = xmlNode.InnerText.Split(Convert.ToChar(" "));
                    xmlNode.InnerText = xmlNoteSplits[0];
                    emends.Add(xmlNode.InnerText);
                }
            }

            return isError;
        }

        /// <summary>
        /// Works through the worksheet's trades view models, not the windows, and resets each
        /// collection.
        /// </summary>
        internal void RefreshAllTradesList()
        {
            foreach (TradesViewModel tradesVm in this.ViewModel.GetTradesViewModels())
            {
                tradesVm.ResetCollection();
            }
        }

        /// <summary>
        /// Copies the global zoom-animation setting onto every chart window currently in the
        /// docker.
        /// </summary>
        internal void RefreshAllZoomAnimated()
        {
            foreach (ChartDocument chart in this.contentDocker.GetAllWindows().Where(w => w is ChartDocument))
            {
                chart.ChartGroup.IsZoomAnimated = DefaultSettings.Instance.IsZoomAnimated;
            }
        }

        /// <summary>
        /// Copies the global default height proportion onto every chart window currently in the
        /// docker.
        /// </summary>
        internal void RefreshAllIndicatorgroupHeightProprotion()
        {
            foreach (ChartDocument chart in this.contentDocker.GetAllWindows().Where(w => w is ChartDocument))
            {
                chart.ChartGroup.DefaultHeightProportion = DefaultSettings.Instance.DefaultHeightProportion;
            }
        }

        /// <summary>
        /// Asks every chart window's group to set its badge again.
        /// </summary>
        internal void RefreshAllBadge()
        {
            foreach (ChartDocument chart in this.contentDocker.GetAllWindows().Where(w => w is ChartDocument))
            {
                chart.ChartGroup.SetBadge();
            }
        }

        /// <summary>
        /// Reports a failure found in SetLayout, with the chart document as sender so listeners
        /// know which chart failed.
        /// </summary>
        private void OnChartGroupAdapterRestoreError(ChartDocument chartDocument)
        {
            if (ChartGroupAdapterRestoreError != null)
            {
                ChartGroupAdapterRestoreError(chartDocument, new EventArgs());
            }
        }

        /// <summary>
        /// Unsubscribes itself from the reporting chart, so each chart reports at most once per
        /// subscription. It logs the exception with a fixed marker in place of the raw XML, then
        /// forwards the event with the original sender.
        /// </summary>
        private void chart_ChartGroupAdapterRestoreError(object sender, ChartGroupAdapterRestoreErrorEventArgs e)
        {
            if (sender is ChartDocument)
            {
                (sender as ChartDocument).ChartGroupAdapterRestoreError -= chart_ChartGroupAdapterRestoreError;
            }

            string stackTrace = "StackTrace=null";
            if (e.Exception.StackTrace != null)
            {
                stackTrace = e.Exception.StackTrace;
            }

            Logger.Instance.LogTechnicalDetails("Hiba a ChartGroupAdapter helyreállításakor. " + e.Exception.Message + Environment.NewLine + stackTrace + Environment.NewLine + "Restore Error");
            Logger.Instance.Log("Hiba a ChartGroupAdapter helyreállításakor. " + e.Exception.Message + Environment.NewLine + "Restore Error");

            if (ChartGroupAdapterRestoreError != null)
            {
                ChartGroupAdapterRestoreError(sender, new EventArgs());
            }
        }
    }
}
