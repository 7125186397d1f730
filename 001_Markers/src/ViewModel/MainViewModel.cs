/*
 * Acts as the root view model of the main window. It restores window geometry and saved
 * credentials from a local file at construction, and later rebuilds worksheets, strategy groups
 * and layouts from cloud storage or from a local restore point. It saves the same state back
 * through file and cloud storages kept in the `storages` map. When the data store reports the
 * ticker list, it fills the shared ticker list and trees and raises `ModelInitialized`. Child view
 * models register through `AddListener`, which puts each one in a typed list, hands it the shared
 * tickers and trees and gives it a default filter. Later summary and trade change sets are pushed
 * to those lists on the UI thread. Setup order matters: the constructor must create `viewConfig`
 * and the storages before `RestoreView` or `Backup` use them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Reflection;

using Markers.Base;
using Markers.Communication;
using static Markers.Communication.MarketConfiguration;
using Markers.Extensions;
using Markers.Model;
using Markers.Model.Infrastructure;
using Markers.Persistency;
using Markers.View.Charting.Compatibility;
using Markers.View.Charting.UserControls;

using MarkersCommunication = Markers.Communication.CommunicationManager;
using MarkersViewModelResources = Markers.ViewModel.Infrastructure.Resources.UIMessages;
using IDataObject = Markers.Persistency.IDataObject;
using TickerItem = Markers.Compatibility.Charting.TickerItem;
using TickerTreeItem = Markers.Compatibility.Charting.TickerTreeItem;
using ChartingSummaryItem = Markers.Compatibility.Charting.SummaryItem;
using TickerItemCollection = Markers.Compatibility.Charting.QuickObservableCollection<Markers.Compatibility.Charting.TickerItem>;

namespace Markers.ViewModel
{
    /// <summary>
    /// Acts as the broadcaster for listener view models and the owner of the workbook, the strategy
    /// groups and the persisted view state; most properties raise `PropertyChanged` only when the
    /// new value differs from the stored one.
    /// </summary>
    public class MainViewModel : MarkersViewModel, IBroadcastingViewModel
    {
        /// <summary>
        /// Set by `RequestTermination` while a user is logged in; the next user status change
        /// clears it and raises `TerminatedOnUserRequest`, so termination waits for the logout to
        /// be reported.
        /// </summary>
        protected bool isTerminating;
        protected string accountName;
        protected bool isUserLoggedIn;
        bool isTrialAccount;

        /// <summary>
        /// Worksheets keyed by their `PersistencyId`; `AddWorksheet` refuses a second sheet with an
        /// id already present, and `HasSheet` follows the count.
        /// </summary>
        protected KeyedViewModelCollection<WorksheetViewModel> workbookViewModels = new KeyedViewModelCollection<WorksheetViewModel>();

        /// <summary>
        /// Each listener type has its own list; `TrySubscribeAction` keeps every list free of
        /// duplicates, and the store event handlers walk these lists to push updates.
        /// </summary>
        protected List<ChartingViewModel> subscribedChartingViewModels = new List<ChartingViewModel>();
        protected List<SummaryViewModel> subscribedSummaryViewModels = new List<SummaryViewModel>();
        protected List<SummaryTop10ViewModel> subscribedSummaryTop10ViewModels = new List<SummaryTop10ViewModel>();
        protected List<SummaryWorst10ViewModel> subscribedSummaryWorst10ViewModels = new List<SummaryWorst10ViewModel>();
        protected List<TradesViewModel> subscribedTradesViewModels = new List<TradesViewModel>();

        /// <summary>
        /// Both are process-wide instances shared with the rest of the program, so events
        /// subscribed on them in the constructor stay attached for the life of this object.
        /// </summary>
        protected User user = User.Instance;
        protected DataStore store = DataStore.Instance;

        /// <summary>
        /// Backing list for `StockMarketItems`, appended to when the ticker list is consumed;
        /// default filters, `GetTickerItemById` and `SelectedTreeItem` all search it.
        /// </summary>
        protected TickerItemCollection tickerItems = new TickerItemCollection();

        /// <summary>
        /// Replaced as a whole when the ticker list is consumed; its first four children are then
        /// copied, by position, into the currency, index/share, expired and raw material trees
        /// below.
        /// </summary>
        protected TickerTreeItem tickerTree = new TickerTreeItem();

        protected TickerTreeItem currencyTickerTree = new TickerTreeItem();

        protected TickerTreeItem indexShareTickerTree = new TickerTreeItem();

        protected TickerTreeItem expiredShareTickerTree = new TickerTreeItem();

        protected TickerTreeItem rawMaterialTickerTree = new TickerTreeItem();

        protected TickerTreeItem marketStockTree = new TickerTreeItem();

        protected TickerTreeItem selectedTickerTreeItem = new TickerTreeItem();

        /// <summary>
        /// Maps each persisted data type to the storage that reads and writes it; filled once in
        /// `PlatformDependentLocalRestore`, and `Dictionary.Add` would throw on a second fill of
        /// the same key.
        /// </summary>
        protected Dictionary<Type, object> storages = new Dictionary<Type, object>();

        /// <summary>
        /// Raised by `OnTerminated`, either at once when no user is logged in or after the logout
        /// has been reported through `UserStatusChanged`.
        /// </summary>
        public event EventHandler<EventArgs> TerminatedOnUserRequest;

        /// <summary>
        /// Raised at the end of `DataStore_TickerListConsumed`, after the ticker list and every
        /// tree have been set.
        /// </summary>
        public event EventHandler<EventArgs> ModelInitialized;

        internal IEnumerable<WorksheetViewModel> Workbook { get { return workbookViewModels; } }

        internal int WorkbookSize { get { return workbookViewModels.Count; } }

        /// <summary>
        /// Returns null instead of throwing when no worksheet has the given id.
        /// </summary>
        internal WorksheetViewModel TryGetWorksheet(Guid id)
        {
            if (workbookViewModels.Contains(id))
            {
                return workbookViewModels[id];
            }

            return null;
        }

        public event EventHandler<DataEventArgs<TickerItem>> TickerChanged;

        /// <summary>
        /// Raised on a successful cloud restore, and also with an empty layout table when nothing
        /// was persisted or when the restore failed; on failure it comes just before
        /// `CloudRestoreErrorCompleted`.
        /// </summary>
        public event EventHandler<CloudRestoreEventArgs> CloudRestoreCompleted;

        /// <summary>
        /// Raised when the cloud data was saved by a newer program version; nothing is applied and
        /// `CloudRestoreCompleted` is not raised in that case.
        /// </summary>
        public event EventHandler<EventArgs> CloudRestoreVersionLowerCompleted;

        public event EventHandler<EventArgs> CloudRestoreErrorCompleted;

        /// <summary>
        /// Carries the restored layouts of a local restore point, using the same argument type as
        /// the cloud restore.
        /// </summary>
        public event EventHandler<CloudRestoreEventArgs> LocalRestoreCompleted;

        /// <summary>
        /// Raised after an async cloud backup finishes, and right away for a trial account or a
        /// backup with cloud saving turned off; every path re-enables the UI first.
        /// </summary>
        public event EventHandler<EventArgs> CloudBackupCompleted;

        /// <summary>
        /// Raised from `UserStatusChanged` each time the user reports an authorized state, after
        /// `IsTrialAccount` has been refreshed.
        /// </summary>
        public event EventHandler UserAuthorized;

        /// <summary>
        /// Refreshed from the user singleton on each status change.
        /// </summary>
        public string AccountName
        {
            get { return accountName; }
            set
            {
                if (accountName != value)
                {
                    accountName = value;
                    OnPropertyChanged("AccountName");
                }
            }
        }

        public bool IsUserLoggedIn
        {
            get { return isUserLoggedIn; }
            set
            {
                if (isUserLoggedIn != value)
                {
                    isUserLoggedIn = value;
                    OnPropertyChanged("IsUserLoggedIn");
                }
            }
        }

        /// <summary>
        /// Updated only while the user is authorized, so after a logout it keeps the last
        /// authorized value.
        /// </summary>
        public bool IsTrialAccount
        {
            get { return isTrialAccount; }
            set
            {
                if (isTrialAccount != value)
                {
                    isTrialAccount = value;
                    OnPropertyChanged("IsTrialAccount");
                }
            }
        }

        protected TickerItem betItem;

        /// <summary>
        /// Looks the ticker up by full name through `GetItem`; the result is returned but not
        /// written to `betItem`, so while that field is null every access searches the list again.
        /// </summary>
        protected TickerItem BETItem { get { return GetItem(ModelResources.StockExchange_BUX_Name, betItem); } }

        /// <summary>
        /// Returns the given item unchanged when it is not null; otherwise it returns the first
        /// ticker whose `FullName` equals the name, or null when there is no match or no list.
        /// </summary>
        private TickerItem GetItem(string tickerName, TickerItem item)
        {
            if (item == null && StockMarketItems != null)
            {
                item = StockMarketItems.FirstOrDefault(i => i.FullName == tickerName);
            }

            return item;
        }

        /// <summary>
        /// Linear search; the first ticker with the id wins and null comes back when none matches.
        /// </summary>
        public TickerItem GetTickerItemById(int id)
        {
            return tickerItems.FirstOrDefault(i => i.Id == id);
        }

        /// <summary>
        /// Setting a new collection swaps the reference; listeners subscribed earlier were handed
        /// the collection that was current at their subscription.
        /// </summary>
        public TickerItemCollection StockMarketItems
        {
            get { return tickerItems; }
            set
            {
                if (tickerItems != value)
                {
                    tickerItems = value;
                    OnPropertyChanged("StockMarketItems");
                }
            }
        }

        /// <summary>
        /// The server's date for the ticker search's expiry filter; raised when the tickers are consumed.
        /// </summary>
        public DateTime? ServerDate
        {
            // There is no backing field, so each read goes to the communication manager.
            get { return CommunicationManager.Instance.ServerDate; }
        }

        public TickerTreeItem TickerTree
        {
            get { return tickerTree; }
            set
            {
                if (tickerTree != value)
                {
                    tickerTree = value;
                    OnPropertyChanged("TickerTree");
                }
            }
        }

        protected bool hasSheet;

        /// <summary>
        /// Kept in step by `AddWorksheet` and `RemoveWorksheet`, which set it to whether the
        /// workbook has any sheet left.
        /// </summary>
        public bool HasSheet
        {
            get { return hasSheet; }
            set
            {
                if (hasSheet != value)
                {
                    hasSheet = value;
                    OnPropertyChanged("HasSheet");
                }
            }
        }

        public TickerTreeItem CurrencyTickerTree
        {
            get { return currencyTickerTree; }
            set
            {
                if (currencyTickerTree != value)
                {
                    currencyTickerTree = value;
                    OnPropertyChanged("CurrencyTickerTree");
                }
            }
        }

        public TickerTreeItem IndexShareTickerTree
        {
            get { return indexShareTickerTree; }
            set
            {
                if (indexShareTickerTree != value)
                {
                    indexShareTickerTree = value;
                    OnPropertyChanged("IndexShareTickerTree");
                }
            }
        }

        public TickerTreeItem ExpiredShareTickerTree
        {
            get { return expiredShareTickerTree; }
            set
            {
                if (expiredShareTickerTree != value)
                {
                    expiredShareTickerTree = value;
                    OnPropertyChanged("ExpiredShareTickerTree");
                }
            }
        }

        public TickerTreeItem RawMaterialTickerTree
        {
            get { return rawMaterialTickerTree; }
            set
            {
                if (rawMaterialTickerTree != value)
                {
                    rawMaterialTickerTree = value;
                    OnPropertyChanged("RawMaterialTickerTree");
                }
            }
        }

        public TickerTreeItem MarketStockTree
        {
            get { return marketStockTree; }
            set
            {
                if (marketStockTree != value)
                {
                    marketStockTree = value;
                    OnPropertyChanged("MarketStockTree");
                }
            }
        }

        /// <summary>
        /// Changing the selection raises `TickerChanged` with the ticker that has the same `Id`, or
        /// with null when no ticker matches; no `PropertyChanged` is raised for this property.
        /// </summary>
        public TickerTreeItem SelectedTreeItem
        {
            get { return selectedTickerTreeItem; }
            set
            {
                if (selectedTickerTreeItem != value)
                {
                    selectedTickerTreeItem = value;
                    var item = tickerItems.FirstOrDefault(i => i.Id == selectedTickerTreeItem.Id);
                    OnTickerChanged(item);
                }
            }
        }

		/// <summary>
		/// Order in which trade listeners list their trades; it is seeded from the store's trade
		/// order in the constructor.
		/// </summary>
		protected ListingOrder flatTradesOrder;

	    public ListingOrder FlatTradesOrder
		{
			get{ return flatTradesOrder; }

			set 
			{
				// A real change makes every subscribed trades view model reset its collection
				// before the property change is announced, so they rebuild under the new order.
				if(flatTradesOrder != value)
				{
					flatTradesOrder = value;

					foreach(var vm in subscribedTradesViewModels)
					{
						vm.ResetCollection();
					}

					OnPropertyChanged("FlatTradesOrder");
				}
			}
		}

		/// <summary>
		/// Used for window size when no local config could be restored, or when a stored size is
		/// zero or negative.
		/// </summary>
		protected const int DEFAULT_WIDTH =  800;
        protected const int DEFAULT_HEIGHT = 600;

        /// <summary>
        /// Filled by the file restore at construction and written back by
        /// `PlatformDependentLocalBackup`.
        /// </summary>
        protected AppConfig localConfig;

        /// <summary>
        /// Holds the persisted worksheet, strategy group and default settings adapters plus the
        /// layout content; created by `PlatformDependentInitialization` and replaced by a local
        /// restore point restore.
        /// </summary>
        protected internal ViewConfig viewConfig;

		/// <summary>
		/// Registers the four storages and then reads the local app config under `AppConfig.Token`;
		/// a read error falls back to empty credentials and default window geometry. The local
		/// `user` refers to the same singleton as the field.
		/// </summary>
		private void PlatformDependentLocalRestore()
		{
            // login user
            var user = User.Instance;

            // App config and local restore points live in files, while the view config and layouts
            // go to the cloud storage.
            storages.Add(typeof(AppConfig), new FileDataStorage<AppConfig>());
            storages.Add(typeof(ViewConfig), new CloudDataStorage<ViewConfig>());
            storages.Add(typeof(LayoutWrapper), new CloudDataStorage<LayoutWrapper>());
            storages.Add(typeof(LocalRestorePoint), new FileDataStorage<LocalRestorePoint>());

            // The cast must match the storage type registered for `AppConfig` just above.
            var restoreResult = ((FileDataStorage<AppConfig>)storages[typeof(AppConfig)]).Restore(AppConfig.Token, out localConfig);

            if (restoreResult.ErrorOccured)
            {
                // An unreadable config clears the saved credentials so that no stale login is
                // offered.
                user.Password = string.Empty;
                user.UserName = string.Empty;
                user.RememberMe = false;

                // set values for default restore points
                this.Height = DEFAULT_HEIGHT;
                this.Width = DEFAULT_WIDTH;
                this.TopPosition = 0;
                this.LeftPosition = 0;
                this.MainWindowState = WindowState.Normal;
                this.ActiveScreenId = 0;
            }
            else
            {
                user.Password = localConfig.StringPassword;
                user.UserName = localConfig.UserName;
                user.RememberMe = localConfig.RememberPassword;

                var state = localConfig.MainWindowState;

                // A stored height of 0 gives 600 and a stored width of 1024 stays 1024; position,
                // window state and monitor number are taken as stored.
                this.Height = (state.Height > 0) ? state.Height : DEFAULT_HEIGHT;
                this.Width = (state.Width > 0) ? state.Width : DEFAULT_WIDTH;
                this.TopPosition = state.Top;
                this.LeftPosition = state.Left;
                this.MainWindowState = state.WindowState;
                this.ActiveScreenId = state.MonitorNumber;

                // A stored port of 0 leaves the communication manager's current streamer port in
                // place.
                if (localConfig.SelectedPort != 0)
                {
                    CommunicationManager.Instance.StreamerPort = localConfig.SelectedPort;
                }
            }
        }

	    /// <summary>
	    /// Starts an async cloud restore of the view config, and all the work happens in the
	    /// completion callback. There, an error resets the default settings; a newer-version save
	    /// or empty data ends early; otherwise adapters are applied, charts and layouts are
	    /// reconciled, worksheets and strategy groups are rebuilt and the layouts are handed on.
	    /// </summary>
	    private void PlatformDependentCloudRestore()
		{
            Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Felület visszaállítása...", Logger.LogType.Information);

            // The lookup key is the runtime type of `viewConfig`, so `viewConfig` must already
            // exist; the constructor creates it before anything can call this.
            var vmStorage = (CloudDataStorage<ViewConfig>)storages[viewConfig.GetType()];
                        
            string token = string.Empty;
            vmStorage.AsyncRestore(token, restoreResult =>
                {
                    // An entry counts as failed when its state reports `ErrorOccured`; a single
                    // failed entry aborts the whole restore.
                    var errors = restoreResult.ErrorState.Where(i => i.Value.ErrorOccured);

                    if (errors.Count() > 0)
			        {
                        foreach (var err in errors)
                        {
                            var ex = err.Value.Exception;
                            // Serialization failures log just their message, while any other
                            // failure logs its key and the whole error state.
                            if (err.Value.Exception is CloudSerializationException)
                            {
                                var cex = ex as CloudSerializationException;

                                Logger.Instance.Log(string.Format("{0} {1}", ModelResources.Logger_Group_Cloud, cex.Message));
                            }
                            else
                            {
                                Logger.Instance.Log(string.Format("{0} {1}: {2}", ModelResources.Logger_Group_Cloud, err.Key, err.Value));
                            }
                        }

                        // Default settings get a fresh adapter so later code never sees a
                        // partially restored one.
                        DefaultSettings.Instance.Adapter = new DefaultSettings.PersistencyAdapter();
                        // Raising the completed event with an empty table first lets listeners
                        // finish their restore flow, and the error event after it reports the
                        // failure; both re-enable the UI.
                        OnCloudRestoreCompleted(new Dictionary<Guid, string>());
                        OnCloudRestoreErrorCompleted();

                        return;
                    }

                    // unlock the base service request channel
                    CommunicationManager.Instance.CommunicationError -= vmStorage.Restore_CommunicationError;

                    // Data saved by a newer version is left unapplied, so the current view model
                    // state stays as it is.
                    if (restoreResult.DataObject.State == PersistencyState.SavedFromNewerVersion)
                    {
                        OnCloudRestoreVersionLowerCompleted();
                        Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Az előző mentés a program újabb verziójában készült.");
                        return;
                    }

                    // With no persisted data, listeners get an empty layout table and this method
                    // does not start streaming.
                    if(restoreResult.DataObject.State == PersistencyState.NoPersistedData)
                    {
                        OnCloudRestoreCompleted(new Dictionary<Guid, string>());
                        Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Nem kaptunk visszaállítható adatot.", Logger.LogType.Warning);
                        return;
                    }

                    viewConfig.StrategyGroups = restoreResult.DataObject.StrategyGroups;
                    viewConfig.DefaultSettingsAdapter = restoreResult.DataObject.DefaultSettingsAdapter;
                    viewConfig.WorkbookAdapters = restoreResult.DataObject.WorkbookAdapters;
                    viewConfig.State = restoreResult.DataObject.State;

					// A missing default settings adapter is replaced by a fresh one before
					// `RestoreFromAdapter`, so the restore never reads a null adapter.
					DefaultSettings.Instance.Adapter = viewConfig.DefaultSettingsAdapter ?? new DefaultSettings.PersistencyAdapter();
				    DefaultSettings.Instance.RestoreFromAdapter();

                    // `ViewContent` must be assigned before `CheckViewConsistency`, which reads
                    // its `Layouts` and removes unmatched entries from them.
                    viewConfig.ViewContent = restoreResult.DataObject.ViewContent;

                    // Returns how many charts have both a valid adapter and a layout; mismatched
                    // charts and layouts are dropped from `viewConfig` before the worksheets are
                    // rebuilt below.
                    var dataStreamHelpers = CheckViewConsistency(viewConfig);

                    store.SetGetDataCount(dataStreamHelpers);

                    // The existing collection is cleared and refilled, not replaced, so bindings
                    // to `StrategyGroups` see the new groups.
                    StrategyGroups.Clear();
                    foreach (var persistencyAdapter in viewConfig.StrategyGroups)
                    {
                        var group = new StrategyTreeItemGroup();
                        group.Adapter = persistencyAdapter;
                        group.RestoreFromAdapter();
                        StrategyGroups.Add(group);
                    }

                    // Worksheets are not cleared first; `AddWorksheet` skips any adapter whose id
                    // is already in the workbook.
                    foreach (var persistencyAdapter in viewConfig.WorkbookAdapters)
			        {
				        var adapter = new WorksheetViewModel();
                        adapter.Adapter = persistencyAdapter;
                        adapter.RestoreFromAdapter();
                        this.AddWorksheet(adapter);
    		        }

                    Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " ViewModel visszaállítva.", Logger.LogType.Information);

                    // START
                    if (dataStreamHelpers < 1)
                    {
                        store.StartStreaming();
                    }

                    // The cleaned layout table goes to listeners so they can rebuild the views
                    // that go with the restored worksheets.
                    OnCloudRestoreCompleted(viewConfig.ViewContent.Layouts);

                    Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " A felület visszaállítása befejeződött.", Logger.LogType.Information);
                });
		}

        /// <summary>
        /// This method is used for Persist application status in case of Client Closing.
        /// </summary>
        private void PlatformDependentLocalBackup()
        {
            // The password is stored only when RememberMe is set and is blanked otherwise;
            // `localConfig` must be non-null here.
            localConfig.RememberPassword = user.RememberMe;
            localConfig.StringPassword = (user.RememberMe) ? user.Password : string.Empty;
            localConfig.UserName = user.UserName;
            localConfig.SelectedPort = CommunicationManager.Instance.StreamerPort;
            localConfig.MainWindowState = new Model.MainWindowState()
                                              {
                                                  Height = this.Height,
                                                  Left = this.LeftPosition,
                                                  MonitorNumber = this.ActiveScreenId,
                                                  Top = this.TopPosition,
                                                  Width = this.Width,
                                                  WindowState = this.MainWindowState
                                              };

            // Saved under the same token that `PlatformDependentLocalRestore` reads from.
            var dict = new Dictionary<string, IDataObject>();
            dict.Add(AppConfig.Token, localConfig);
			((FileDataStorage<AppConfig>)storages[localConfig.GetType()]).Backup(dict);
        }


        /// <summary>
        /// Updates `viewConfig` from the live workbook, strategy groups and default settings, then
        /// sends the version, the layouts and the view config to cloud storage in one async backup.
        /// A trial account returns before anything is touched and raises no event.
        /// </summary>
        private void PlatformDependentCloudBackup(object serializableContent)
        {
            // A content object that is not a `Dictionary<Guid, string>` becomes null here and is
            // passed to `LayoutWrapper` as it is.
            var views = serializableContent as Dictionary<Guid, string>;

            if (user.UserName.Equals(MarkersViewModelResources.TrialAccountName))
            {
                return;
            }

            viewConfig.State = PersistencyState.SavedFromCurrentVersion;
            viewConfig.ViewContent = new LayoutWrapper(views);
            // workbooks
            DefaultSettings.Instance.UpdateAdapter();
            viewConfig.DefaultSettingsAdapter = DefaultSettings.Instance.Adapter;

		    // Fresh lists each time, so adapters from an earlier backup are not saved twice.
		    viewConfig.WorkbookAdapters = new List<WorksheetViewModel.PersistencyAdapter>();
            foreach (var adapter in Workbook)
            {
                adapter.UpdateAdapter();
                viewConfig.WorkbookAdapters.Add(adapter.Adapter);
			}

		    viewConfig.StrategyGroups = new List<StrategyTreeItemGroup.PersistencyAdapter>();
        
            // trading strategies
            foreach (var item in StrategyGroups)
            {
                item.UpdateAdapter();
                viewConfig.StrategyGroups.Add(item.Adapter);
            }

            var vmStorage = (CloudDataStorage<ViewConfig>)storages[viewConfig.GetType()];

            // Three entries under fixed cloud tokens: a version marker, the view layouts and the
            // whole view config.
            var dataLayoutList = new Dictionary<string, IDataObject> ();
            var version = new MarkersVersion();
            dataLayoutList.Add(Communication.Infrastructure.Resources.CloudTokens.VersionToken, version);
            dataLayoutList.Add(Communication.Infrastructure.Resources.CloudTokens.ViewTokenWPF, viewConfig.ViewContent);
            dataLayoutList.Add(Communication.Infrastructure.Resources.CloudTokens.ViewModelToken, viewConfig);
			
            // The completion handler does not look at the per-action states, so
            // `CloudBackupCompleted` is raised whatever the outcome.
            vmStorage.AsyncBackup(dataLayoutList, actionStates =>
			    {
				    OnCloudBackupCompleted();
			    });
        }

	    /// <summary>
	    /// Must run before any cloud restore or backup, since those look up their storage by
	    /// `viewConfig.GetType()`.
	    /// </summary>
	    private void PlatformDependentInitialization()
		{
            this.viewConfig = new ViewConfig();
        }

        /// <summary>
        /// Writes a restore point to the given path. A separate `ViewConfig` is built so the field
        /// is left alone, and the layouts are stored as a serialized string. The active workbook id
        /// is not set on this copy.
        /// </summary>
        private void PlatformDependentSecurityBackup(object serializableContent, string path)
        {
            Logger.Instance.Log(ModelResources.Logger_Group_File + "Felület helyi mentése (" + path + ")...", Logger.LogType.Information);

            var views = serializableContent as Dictionary<Guid, string>;

            // This local shadows the `viewConfig` field on purpose, so a security backup does not
            // change the cloud state.
            var viewConfig = new ViewConfig ();
            viewConfig.State = PersistencyState.SavedFromCurrentVersion;

            // workbooks
            DefaultSettings.Instance.UpdateAdapter();
            viewConfig.DefaultSettingsAdapter = DefaultSettings.Instance.Adapter;
            viewConfig.WorkbookAdapters = new List<WorksheetViewModel.PersistencyAdapter>();
            foreach (var adapter in Workbook)
            {
                adapter.UpdateAdapter();
                viewConfig.WorkbookAdapters.Add(adapter.Adapter);
            }

            viewConfig.StrategyGroups = new List<StrategyTreeItemGroup.PersistencyAdapter>();

            // trading strategies
            foreach (var item in StrategyGroups)
            {
                item.UpdateAdapter();
                viewConfig.StrategyGroups.Add(item.Adapter);
            }

            var localRestorePoint = new LocalRestorePoint();
            var layoutTable = new LayoutWrapper(views);
            localRestorePoint.ViewConfig = viewConfig;
            localRestorePoint.ViewContent = layoutTable.CustomSerialize().ToString();

            // The local `store` shadows the data store field; it is the file storage for restore
            // points.
            var store = (FileDataStorage<LocalRestorePoint>)storages[localRestorePoint.GetType()];
            var dataToSave = new Dictionary<string, IDataObject>();
            // The path serves as the storage key, and `PlatformDependentSecurityRestore` reads
            // with the same path.
            dataToSave.Add(path, localRestorePoint);

            store.Backup(dataToSave);

            Logger.Instance.Log(ModelResources.Logger_Group_File + "Felület elmentve.", Logger.LogType.Information);
        }

        /// <summary>
        /// Loads a restore point from the path. On success it stops streaming, swaps in a new view
        /// config, rebuilds worksheets, default settings and strategy groups and hands the layouts
        /// on through `LocalRestoreCompleted`. On failure it only logs, and UI, streaming and event
        /// state stay unchanged.
        /// </summary>
        private void PlatformDependentSecurityRestore(string path)
        {
            Logger.Instance.Log(ModelResources.Logger_Group_File + "Helyi mentési pont (" + path + ") visszatöltése...", Logger.LogType.Information);

            LocalRestorePoint localRestorePoint;
            var store = (FileDataStorage<LocalRestorePoint>)storages[typeof(LocalRestorePoint)];
            var restoreState = store.Restore(path, out localRestorePoint);

            if (!restoreState.ErrorOccured)
            {
                // Streaming is stopped and not restarted here; `RestartStreaming` is the public
                // way to start it again.
                DataStore.Instance.StopStreaming();
                this.viewConfig = new ViewConfig();
                // Clearing first lets sheets with the same ids be added again, and default titles
                // count again from 1.
                this.workbookViewModels.Clear();

                viewConfig.ActiveWorkbookPersistencyId = localRestorePoint.ViewConfig.ActiveWorkbookPersistencyId;

                viewConfig.DefaultSettingsAdapter = localRestorePoint.ViewConfig.DefaultSettingsAdapter;


                viewConfig.WorkbookAdapters = localRestorePoint.ViewConfig.WorkbookAdapters;

                viewConfig.StrategyGroups = localRestorePoint.ViewConfig.StrategyGroups;
                
                viewConfig.State = localRestorePoint.ViewConfig.State;

                // Same null fallback as the cloud restore, so `RestoreFromAdapter` always has an
                // adapter.
                DefaultSettings.Instance.Adapter = viewConfig.DefaultSettingsAdapter ?? new DefaultSettings.PersistencyAdapter();
                DefaultSettings.Instance.RestoreFromAdapter();

                foreach (var persistencyAdapter in viewConfig.WorkbookAdapters)
                {
                    var adapter = new WorksheetViewModel();
                    adapter.Adapter = persistencyAdapter;
                    adapter.RestoreFromAdapter();
                    this.AddWorksheet(adapter);
                }

                StrategyGroups.Clear();
                foreach (var persistencyAdapter in viewConfig.StrategyGroups)
                {
                    var group = new StrategyTreeItemGroup();
                    group.Adapter = persistencyAdapter;
                    group.RestoreFromAdapter();
                    StrategyGroups.Add(group);
                }


                Logger.Instance.Log(ModelResources.Logger_Group_File + " ViewModel visszaállítva.", Logger.LogType.Information);

                // DataLayout FileBased restore
                viewConfig.ViewContent.CustomDeserialize(localRestorePoint.ViewContent);
				
                OnLocalRestoreCompleted(viewConfig.ViewContent.Layouts);

                Logger.Instance.Log(ModelResources.Logger_Group_File + " A felület visszaállítása befejeződött.", Logger.LogType.Information);
            }
            else
            {
                Logger.Instance.Log(ModelResources.Logger_Group_File + "Helyi mentési pont visszatöltése sikertelen: " + restoreState.ErrorMessage);
            }
        }

		/// <summary>
		/// Main window geometry, filled by the local restore and read back by the local backup.
		/// </summary>
		public double Height { get; set; }
		public double Width { get; set; }
		public double TopPosition { get; set; }
		public double LeftPosition { get; set; }
		public WindowState MainWindowState { get; set; }
		public int ActiveScreenId { get; set; }

		/// <summary>
		/// Null until `CreateStrategyGroups` runs at the end of the constructor; the restore paths
		/// clear and refill this one instance.
		/// </summary>
		ObservableCollection<StrategyTreeItemGroup> strategyGroups;

		public ObservableCollection<StrategyTreeItemGroup> StrategyGroups
		{
			get { return strategyGroups; }
			set
			{
				if (strategyGroups != value)
				{
					strategyGroups = value;
					OnPropertyChanged("StrategyGroups");
				}
			}
		}

		/// <summary>
		/// Sum of children over all groups, e.g. groups with 2 and 3 strategies give 5; it raises
		/// no change notification.
		/// </summary>
		public int StrategyCount
		{
			get { return StrategyGroups.Sum(strategyGroup => strategyGroup.Children.Count); }
		}

		private void CreateStrategyGroups ()
		{
			StrategyGroups = new ObservableCollection<StrategyTreeItemGroup> ();
		}

		public string Title
		{
			get
			{
				var arrVersion = Assembly.GetExecutingAssembly ().GetName ().Version.ToString ().Split ('.');
				string version = arrVersion [0] + "." + arrVersion [1];

				return "Markers " + version;
			}
		}

        /// <summary>
        /// The order matters: `viewConfig` is created, then storages and local settings are
        /// restored, then the user, store and communication events are hooked. The UI stays
        /// disabled until a restore or the trial path enables it again.
        /// </summary>
        public MainViewModel()
            : base()
        {
            this.PlatformDependentInitialization();

            this.PlatformDependentLocalRestore();

            user.StatusChanged += new EventHandler<EventArgs>(UserStatusChanged);

            store.TickerListConsumed += DataStore_TickerListConsumed;

            store.SummaryUpdated += DataStore_SummaryUpdated;

            store.FlatTradesUpdated += DataStore_FlatTradesUpdated;

            MarkersCommunication.Instance.StreamingStatusChanged += Communication_StreamingStatusChanged;

			// No trades listener exists yet, so this only copies the store's order and raises the
			// property change.
			FlatTradesOrder = store.TradesOrder;

            DisableUI = true;
            base.BusyIndicatorContent = MarkersViewModelResources.IndicatorMessage_Init;

            // Before this line `StrategyGroups` is null, so nothing in the constructor above may
            // use it.
            CreateStrategyGroups();
        }

        // ui

        public void RequestSuspendOnComputing()
        {
            // Only toggles the store's computing flag; `RequestRestoreOnComputing` sets it back.
            store.IsComputingEnabled = false;
        }

        public void RequestRestoreOnComputing()
        {
            store.IsComputingEnabled = true;
        }

        /// <summary>
        /// Adds a sheet unless one with the same `PersistencyId` exists and returns whether it was
        /// added. The sheet's listeners are restored against this broadcaster first, and an empty
        /// title gets a number one past the current size, e.g. 3 with two sheets.
        /// </summary>
        public bool AddWorksheet(WorksheetViewModel sheet)
        {
            if (!workbookViewModels.Contains(sheet.PersistencyId))
            {
                sheet.RestoreListeners(this);
                if (string.IsNullOrEmpty(sheet.Title))
                {
                    sheet.Title = string.Format(MarkersViewModelResources.WorksheetDefaultTitleFormat, (WorkbookSize + 1).ToString());
                }
                workbookViewModels.Add(sheet);
                this.HasSheet = this.workbookViewModels.Count > 0;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false, and changes nothing, when no sheet with that id is in the workbook;
        /// otherwise it resets the sheet's listeners before removing it.
        /// </summary>
        public bool RemoveWorksheet(WorksheetViewModel sheet)
        {
            if (workbookViewModels.Contains(sheet.PersistencyId))
            {
                sheet.ResetListeners(this);
                workbookViewModels.Remove(sheet);
                this.HasSheet = this.workbookViewModels.Count > 0;

                return true;
            }
            return false;
        }

        // hálózati

        public bool AddListener(IListenerViewModel vm)
        {
            bool subscribeResult = false;

            if (vm is TradesViewModel)
            {
                subscribeResult = Subscribe(vm as TradesViewModel);
            }
            else if (vm is SummaryViewModel)
            {
                subscribeResult = Subscribe(vm as SummaryViewModel);
            }
            else if (vm is SummaryTop10ViewModel)
            {
                subscribeResult = Subscribe(vm as SummaryTop10ViewModel);
            }
            else if (vm is SummaryWorst10ViewModel)
            {
                subscribeResult = Subscribe(vm as SummaryWorst10ViewModel);
            }

            // The broadcaster is set only on a new subscription, so a second call for the same
            // view model returns false and leaves it alone.
            if (subscribeResult && (vm.Broadcaster != this))
            {
                vm.Broadcaster = this;
            }

            return subscribeResult;
        }

        /// <summary>
        /// Registers a trades view model and hands it the shared trees and ticker list. It sets a
        /// default filter only when the view model has no filter yet, and an existing filter is
        /// kept as it is.
        /// </summary>
        protected bool Subscribe(TradesViewModel vm)
        {
            if (SubscribeAction(vm))
            {
                vm.TickerTree = TickerTree;
                vm.MarketStockTree = MarketStockTree;
                vm.StockMarketItems = StockMarketItems;

                if (vm.Filter == null || vm.Filter.Count == 0)
                {
                    // With no default filter, all index-type tickers are kept plus the two
                    // exchange tickers named in resources.
                    if (string.IsNullOrEmpty(vm.DefaultFilter))
                    {
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => i.Type == InstrumentType.Index || i.FullName == ModelResources.StockExchange_BUX_Name || i.FullName == ModelResources.StockExchange_BUMIX_Name));
                    }
                    else if (vm.DefaultFilter == ModelResources.StockExchange_BET_Name)
                    {
                        // For the BET default, index tickers whose parent is the `BETItem` ticker
                        // are kept, plus the same two named tickers.
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => (i.Type == InstrumentType.Index && i.ParentId == BETItem.Id) || i.FullName == ModelResources.StockExchange_BUX_Name || i.FullName == ModelResources.StockExchange_BUMIX_Name));
                    }
                    else
                    {
                        var filterItem = StockMarketItems.FirstOrDefault(i => i.FullName == vm.DefaultFilter);
                        // An unknown default filter name leaves the filter untouched, but the
                        // collection is still reset below.
                        if (filterItem != null)
                        {
                            vm.Filter = new TickerItemCollection(tickerItems.Where(i => i.Type == InstrumentType.Index && i.ParentId == filterItem.Id));
                        }
                    }

                    vm.ResetCollection();
                }
                
                return true;
            }

            return false;
        }

		/// <summary>
		/// Registers a summary view model like the trades overload, but its default filters keep
		/// only tickers of markets that are open now, as found by `GetMarketIds`.
		/// </summary>
		protected bool Subscribe(SummaryViewModel vm)
		{
			if (SubscribeAction(vm))
			{
				vm.TickerTree = TickerTree;
                vm.MarketStockTree = MarketStockTree;
				vm.StockMarketItems = StockMarketItems;

				var markets = GetMarketIds();

                // True when any configured market row with the BET prefix is open.
                bool isBETOpen = false;
                foreach (MarketDefinition market in CommunicationManager.Instance.Configuration.Rows)
                {
                    if(market.Status == MarketStatus.Open && market.Prefix == ModelResources.StockExchange_BET_Name)
                    {
                        isBETOpen = true;
                    }
                }

                if (vm.Filter == null || vm.Filter.Count == 0)
				{
                    if (string.IsNullOrEmpty(vm.DefaultFilter))
					{
						// a kinyitó piacok részvényei (BET), Deviza, MKW's, ETF's
						vm.Filter = new TickerItemCollection(tickerItems.Where(i => (markets.Contains(i.ParentId) && i.Type == InstrumentType.Index) || (isBETOpen && (i.FullName == ModelResources.StockExchange_BUX_Name || i.FullName == ModelResources.StockExchange_BUMIX_Name)) || i.Type == InstrumentType.Currency));
					}
                    else if (vm.DefaultFilter == ModelResources.StockExchange_BET_Name)
                    {
                        // OPEN BET Indexek
						// OPEN piacok MKW-i
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => (markets.Contains(i.ParentId) && i.Type == InstrumentType.Index && i.GroupId != 2593 && i.ParentId == BETItem.Id) || (isBETOpen && (i.FullName == ModelResources.StockExchange_BUX_Name || i.FullName == ModelResources.StockExchange_BUMIX_Name))));
                    }
                    else if (vm.DefaultFilter == ModelResources.StockExchange_FX_Name)
                    {
                        // deviza
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => i.Type == InstrumentType.Currency));
                    }
					else
					{
						var filterItem = StockMarketItems.FirstOrDefault(i => i.FullName == vm.DefaultFilter);
						if(filterItem != null)
						{
							vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index && i.ParentId == filterItem.Id)));
						}
					}

					vm.ResetCollection();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Maps each open market row to a ticker id: the BET prefix maps to `BETItem.Id`, and other
		/// prefixes map to the ticker whose full name equals the prefix. Unmatched and closed rows
		/// are skipped, e.g. open BET, an open market whose ticker has id 17 and a closed one give
		/// [BET id, 17]. With no open market the list is empty and every market-bound filter comes
		/// out empty.
		/// </summary>
		private List<int> GetMarketIds()
		{
			var markets = new List<int>();
			foreach (MarketDefinition market in CommunicationManager.Instance.Configuration.Rows)
			{
				if(market.Status == MarketStatus.Open)
				{
                    if(market.Prefix == ModelResources.StockExchange_BET_Name)
                    {
                        markets.Add(BETItem.Id);
						continue;
                    }

					var marketItem = StockMarketItems.FirstOrDefault(i => i.FullName == market.Prefix);
					if(marketItem != null)
					{
						markets.Add(marketItem.Id);
					}
				}
			}
			return markets;
		}

		/// <summary>
		/// Same registration and filter choice as the worst 10 overload; unlike the summary
		/// overload, the named exchange tickers are not added here.
		/// </summary>
		protected bool Subscribe(SummaryTop10ViewModel vm)
		{
			if (SubscribeAction(vm))
			{
				vm.TickerTree = TickerTree;
                vm.MarketStockTree = MarketStockTree;
				vm.StockMarketItems = StockMarketItems;

				var markets = GetMarketIds();

				if (vm.Filter == null || vm.Filter.Count == 0)
				{
					if (string.IsNullOrEmpty(vm.DefaultFilter))
					{
						// a nyitó piacok részvényei (BET), mkw, index,
						vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index)));
					}
                    else if (vm.DefaultFilter == ModelResources.StockExchange_BET_Name)
                    {
						// Share-ek
						// csak BÉT nyitott
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index && i.ParentId == BETItem.Id)));
                    }
                    else if (vm.DefaultFilter == ModelResources.StockExchange_FX_Name)
                    {
						// deviza
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => i.Type == InstrumentType.Currency));
                    }
					else
					{
						var filterItem = StockMarketItems.FirstOrDefault(i => i.FullName == vm.DefaultFilter);
						if(filterItem != null)
						{
							vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index && i.ParentId == filterItem.Id)));
						}
					}

					vm.ResetCollection();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same logic as the top 10 overload, applied to worst 10 view models.
		/// </summary>
		protected bool Subscribe(SummaryWorst10ViewModel vm)
		{
			if (SubscribeAction(vm))
			{
				vm.TickerTree = TickerTree;
                vm.MarketStockTree = MarketStockTree;
				vm.StockMarketItems = StockMarketItems;

				var markets = GetMarketIds();

				if (vm.Filter == null || vm.Filter.Count == 0)
				{
					if (string.IsNullOrEmpty(vm.DefaultFilter))
					{
						// a nyitó piacok részvényei (BET), mkw, index,
						vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index)));
					}
                    else if (vm.DefaultFilter == ModelResources.StockExchange_BET_Name)
                    {
						// Share-ek
						// csak BÉT nyitott
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index && i.ParentId == BETItem.Id)));
                    }
                    else if (vm.DefaultFilter == ModelResources.StockExchange_FX_Name)
                    {
						// deviza
                        vm.Filter = new TickerItemCollection(tickerItems.Where(i => i.Type == InstrumentType.Currency));
                    }
					else
					{
						var filterItem = StockMarketItems.FirstOrDefault(i => i.FullName == vm.DefaultFilter);
						if(filterItem != null)
						{
							vm.Filter = new TickerItemCollection(tickerItems.Where(i => markets.Contains(i.ParentId) && (i.Type == InstrumentType.Index && i.ParentId == filterItem.Id)));
						}
					}

					vm.ResetCollection();
				}
				return true;
			}
			return false;
		}

        /// <summary>
        /// Returns true when the view model was in its list and got removed. The broadcaster is set
        /// to null only when the removal returns false; a successful removal leaves it as it was.
        /// </summary>
        public bool RemoveListener(IListenerViewModel vm)
        {
            bool unsubscribeResult = SubscribeAction(vm, true);
            if (!unsubscribeResult)
            {
                vm.Broadcaster = null;
            }
            return unsubscribeResult;
        }

        /// <summary>
        /// Picks the list by the first type check that matches, in the order shown; a type that
        /// matches none returns false. Charting view models can only be registered through this
        /// method, not through `AddListener`.
        /// </summary>
        protected bool SubscribeAction(IListenerViewModel viewModel, bool isUnsubscribe = false)
        {
            if (viewModel is SummaryViewModel)
            {
                return TrySubscribeAction<SummaryViewModel>(subscribedSummaryViewModels, viewModel as SummaryViewModel, isUnsubscribe);
            }
            else if (viewModel is SummaryTop10ViewModel)
            {
                return TrySubscribeAction<SummaryTop10ViewModel>(subscribedSummaryTop10ViewModels, viewModel as SummaryTop10ViewModel, isUnsubscribe);
            }
            else if (viewModel is SummaryWorst10ViewModel)
            {
                return TrySubscribeAction<SummaryWorst10ViewModel>(subscribedSummaryWorst10ViewModels, viewModel as SummaryWorst10ViewModel, isUnsubscribe);
            }
            else if (viewModel is ChartingViewModel)
            {
                return TrySubscribeAction<ChartingViewModel>(subscribedChartingViewModels, viewModel as ChartingViewModel, isUnsubscribe);
            }
            else if (viewModel is TradesViewModel)
            {
                return TrySubscribeAction<TradesViewModel>(subscribedTradesViewModels, viewModel as TradesViewModel, isUnsubscribe);
            }

            return false;
        }

        /// <summary>
        /// Adds when subscribing and the view model is absent, removes when unsubscribing and it is
        /// present, and returns false in the other two cases.
        /// </summary>
        protected bool TrySubscribeAction<T>(List<T> list, MarkersViewModel vm, bool isUnsubscribe = false) where T : MarkersViewModel
        {
            T castedVM = (T)vm;

            // Contains equals the flag exactly when an action is due: absent with false means add,
            // present with true means remove.
            bool doesContainAndShoudNot = (list.Contains(castedVM) == isUnsubscribe);
            if (doesContainAndShoudNot)
            {
                if (isUnsubscribe)
                {
                    list.Remove(castedVM);
                }
                else
                {
                    list.Add(castedVM);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs once the store has the ticker list. It appends the tickers, pushes the full summary
        /// set to all three summary lists, rebuilds the trees and raises `ModelInitialized`.
        /// `AddRange` appends, so a second call would add the tickers again.
        /// </summary>
        private void DataStore_TickerListConsumed(object sender, EventArgs e)
        {
            OnPropertyChanged("ServerDate");
            StockMarketItems.AddRange(store.StockMarketItems.ToViewModelItem());
            UpdateSubscribedSummaries(store.SummaryItems.ToViewModelEnum());
            UpdateSubscribedSummariesTop10(store.SummaryItems.ToViewModelEnum());
            UpdateSubscribedSummariesWorst10(store.SummaryItems.ToViewModelEnum());

			TickerTree = store.TickerTree.ToViewModelTree();

		    // Children are taken by position 0 to 3; with only three children, for instance, the
		    // raw material tree keeps its previous value and an error is logged.
		    if (TickerTree.Children.Count() > 0)
		    {
                CurrencyTickerTree = TickerTree.Children.ElementAt(0);
		    }
		    else
		    {
                Logger.Instance.Log("Nem sikerült a Deviza lista létrehozása.", Logger.LogType.Error);
		    }

            if (TickerTree.Children.Count() > 1)
            {
			    IndexShareTickerTree = TickerTree.Children.ElementAt(1);
			} 
			else
            {
			    Logger.Instance.Log("Nem sikerült a Indexek, Részvények lista létrehozása.", Logger.LogType.Error);
            }

			if (TickerTree.Children.Count() > 2)
            {
				ExpiredShareTickerTree = TickerTree.Children.ElementAt(2);
			} 
            else
            {
			    Logger.Instance.Log("Nem sikerült a Kivezetett Instrumentumok lista létrehozása.", Logger.LogType.Error);
            }

            if (TickerTree.Children.Count() > 3)
            {
                RawMaterialTickerTree = TickerTree.Children.ElementAt(3);
            }
            else
            {
                Logger.Instance.Log("Nem sikerült a Nyersanyagok lista létrehozása.", Logger.LogType.Error);
            }

			MarketStockTree = store.MarketStockTree.ToViewModelTree();

            // Raised last, so handlers see the finished tickers and trees.
            this.OnModelInitialized();
        }

        // SummaryViewModel veszi tudomásul a változásokat
        void DataStore_SummaryUpdated(object sender, DataUpdatedEventArgs<Markers.Model.SummaryItem> e)
        {
            // Raised on the store's workers: the lists that the views show change on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Each list gets its own conversion of the change set.
                UpdateSubscribedSummaries(e.ChangeSet.ToViewModelEnum());
                UpdateSubscribedSummariesTop10(e.ChangeSet.ToViewModelEnum());
                UpdateSubscribedSummariesWorst10(e.ChangeSet.ToViewModelEnum());
            }));
        }

        /// <summary>
        /// Sends the change set to every registered summary view model in registration order.
        /// </summary>
        private void UpdateSubscribedSummaries(IEnumerable<ChartingSummaryItem> changeSet)
        {
            foreach (SummaryViewModel vm in subscribedSummaryViewModels)
            {
                vm.UpdateCollection(changeSet);
            }
        }

        private void UpdateSubscribedSummariesTop10(IEnumerable<ChartingSummaryItem> changeSet)
        {
            foreach (SummaryTop10ViewModel vm in subscribedSummaryTop10ViewModels)
            {
                vm.UpdateCollection(changeSet);
            }
        }

        private void UpdateSubscribedSummariesWorst10(IEnumerable<ChartingSummaryItem> changeSet)
        {
            foreach (SummaryWorst10ViewModel vm in subscribedSummaryWorst10ViewModels)
            {
                vm.UpdateCollection(changeSet);
            }
        }

        // TradesViewModel veszi tudomásul a változásokat
        void DataStore_FlatTradesUpdated(object sender, DataUpdatedEventArgs<Trade> e)
        {
            // The change set is materialized on the raising thread, so the UI-thread delegate
            // works on a fixed list.
            List<Trade> updateList = e.ChangeSet.ToList();
            // Raised on the calculator's worker: the trade lists change on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (TradesViewModel vm in subscribedTradesViewModels)
                {
                    vm.UpdateCollection(updateList);
                }
            }));
        }

        void Communication_StreamingStatusChanged(object sender, EventArgs e)
        {
            // Every change to the connected state clears the trade lists, and the trades that
            // follow from the stream refill them; other states are ignored.
            if (CommunicationManager.Instance.StreamingStatus == CommunicationManager.StreamingState.Connected)
            {
                foreach (TradesViewModel vm in subscribedTradesViewModels)
                {
                    vm.ClearCollection();
                }
            }
        }

        /// <summary>
        /// Persist Workbook state according to client cloud persistence setting value
        /// </summary>
        /// <param name="serializableContent"></param>
        /// <param name="isCloudBackup"></param>
        public void Backup(object serializableContent, bool isCloudBackup)
        {
            if (user.UserName.Equals(MarkersViewModelResources.TrialAccountName))
            {
                OnCloudBackupCompleted();
                return;
            }

            BusyIndicatorContent = MarkersViewModelResources.IndicatorMessage_Backup;
            DisableUI = true;

            this.PlatformDependentLocalBackup();

            if (isCloudBackup)
            {
                this.PlatformDependentCloudBackup(serializableContent);
            }
            else
            {
                OnCloudBackupCompleted();
            }
        }

        /// <summary>
        /// Runs synchronously and raises no event; the UI is disabled only for the time the file is
        /// being written.
        /// </summary>
        public void ManualSecurityBackup(object serializableContent, string fileName)
        {
            base.BusyIndicatorContent = MarkersViewModelResources.IndicatorMessage_RestorePoint_Backup;

            this.DisableUI = true;

            PlatformDependentSecurityBackup(serializableContent, fileName);

            this.DisableUI = false;
        }

	    private void OnCloudBackupCompleted()
	    {
		    // The UI is enabled before handlers run, so they may start new UI work.
		    DisableUI = false;
		    if (CloudBackupCompleted != null)
		    {
			    CloudBackupCompleted(this, new EventArgs());
		    }
	    }

        /// <summary>
        /// Unlike the backup, this does not change the busy indicator or `DisableUI` before the
        /// restore.
        /// </summary>
        public void ManualSecurityRestore(string path)
        {
            this.PlatformDependentSecurityRestore(path);
        }

        public void RestartStreaming()
        {
            DataStore.Instance.StartStreaming();
        }

        private void OnCloudRestoreCompleted(Dictionary<Guid, string> viewContent)
        {
            // Switches the busy message to the computing text while the UI is enabled, and then
            // passes the layouts to handlers.
            BusyIndicatorContent = MarkersViewModelResources.IndicatorMessage_Compute;
            DisableUI = false;
            if (CloudRestoreCompleted != null)
            {
                CloudRestoreCompleted(this, new CloudRestoreEventArgs(viewContent));
            }
        }

        private void OnCloudRestoreVersionLowerCompleted()
        {
            DisableUI = false;
            if (CloudRestoreVersionLowerCompleted != null)
            {
                CloudRestoreVersionLowerCompleted(this, new EventArgs());
            }
        }

        private void OnCloudRestoreErrorCompleted()
        {
            DisableUI = false;
            if (CloudRestoreErrorCompleted != null)
            {
                CloudRestoreErrorCompleted(this, new EventArgs());
            }
        }

        private void OnLocalRestoreCompleted(Dictionary<Guid, string> viewContent)
        {
            DisableUI = false;
            if (LocalRestoreCompleted != null)
            {
                LocalRestoreCompleted(this, new CloudRestoreEventArgs(viewContent));
            }
        }

        private void OnModelInitialized()
        {
            // a modell feltoltese utan modositjuk a busy indicator-t
            BusyIndicatorContent = MarkersViewModelResources.IndicatorMessage_Cloud;
            if (ModelInitialized != null)
            {
                ModelInitialized(this, new EventArgs());
            }
        }

		/// <summary>
		/// The ticker passed on may be null when the selected tree item has no matching ticker.
		/// </summary>
		private void OnTickerChanged(TickerItem ti)
        {
            if (TickerChanged != null)
            {
                TickerChanged(this, new DataEventArgs<TickerItem>(ti));
            }
        }

        /// <summary>
        /// With a logged-in user, termination is postponed until the logout is reported back
        /// through `UserStatusChanged`.
        /// </summary>
        public void RequestTermination()
        {
            if (this.isUserLoggedIn)
            {
                this.isTerminating = true;
                this.user.Logout();
            }
            else
            {
                OnTerminated();
            }
        }

        /// <summary>
        /// Copies login state and account name from the user singleton. It finishes a pending
        /// termination first, and then, if the user is authorized, refreshes the trial flag and
        /// raises `UserAuthorized`.
        /// </summary>
        private void UserStatusChanged(object sender, EventArgs e)
        {
            this.IsUserLoggedIn = this.user.IsAuthorized;
            this.AccountName = this.user.UserName;

            if (this.isTerminating)
            {
                this.isTerminating = false;
                OnTerminated();
            }

            if (this.user.IsAuthorized)
            {
                this.IsTrialAccount = this.user.IsTrialAccount;
                if (this.UserAuthorized != null)
                {
                    this.UserAuthorized(this, new EventArgs());
                }
            }
        }

        private void OnTerminated()
        {
            if (TerminatedOnUserRequest != null)
            {
                TerminatedOnUserRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only the connected network status counts as available.
        /// </summary>
        internal bool IsServerAvailable()
        {
            if (CommunicationManager.Instance.NetworkStatus == ConnectivityStatus.Connected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive name match within the given group only; other groups are not
        /// searched.
        /// </summary>
        public bool IsAlreadyStrategy(string name, StrategyTreeItemGroup strategyGroup)
        {
            return strategyGroup.Children.Any(adapter => adapter.Name == name);
        }

        /// <summary>
        /// Non-trial users get the async cloud restore. Trial users get streaming started and the
        /// UI enabled at once, with no restore event raised.
        /// </summary>
        public void RestoreView()
        {
            if (!user.UserName.Equals(MarkersViewModelResources.TrialAccountName))
            {
                this.PlatformDependentCloudRestore();
            }
            else
            {
                DataStore.Instance.StartStreaming();
                DisableUI = false;
            }
        }

        /// <summary>
        /// Works on the `viewConfig` field. Chart ids whose market item is known to the store are
        /// matched against layout keys that hold a chart adapter marker. Charts without a layout
        /// and layouts without a chart are removed, and the number of matches is returned. E.g.
        /// chart ids {A, B} and layout keys {B, C} give 1, with chart A and layout C removed.
        /// </summary>
        private int CheckViewConsistency(ViewConfig config)
        {
            List<Guid> vmkeys = new List<Guid>();
            foreach (var worksheetvmAdapter in viewConfig.WorkbookAdapters)
            {
                foreach (ChartingViewModel.PersistencyAdapter chartingVmAdapter in worksheetvmAdapter.Charts)
                {
                    Guid guid;
                    // Charts with no market item, an item unknown to the store or an unparsable id
                    // never enter `vmkeys`. Their layout, if any, ends up in `viewOnly` and is
                    // removed, while the chart adapter itself is kept.
                    if (chartingVmAdapter.MarketItem != null && DataStore.Instance.TryGetStockMarketItem(chartingVmAdapter.MarketItem.Id) != null && Guid.TryParse(chartingVmAdapter.PersistencyId, out guid))
                    {
                        vmkeys.Add(guid);
                    }
                }
            }

            IEnumerable<Guid> viewKeys = viewConfig.ViewContent.Layouts.Where(l => l.Value.Contains(Communication.Infrastructure.Resources.CloudTokens.ChartAdapterId)).Select(l => l.Key);

            // Counted before any removal, so the result is the number of matched pairs in the data
            // as loaded.
            int dataStreamHelpers = vmkeys.Intersect(viewKeys).Count();

            // `vmOnly` is lazy and is evaluated against the live layouts, so the charts must be
            // pruned before any layout is removed below.
            var vmOnly = vmkeys.Except(viewKeys);

            // Copied to a list because `viewKeys` enumerates `Layouts`, which the loop below
            // changes.
            var viewOnly = viewKeys.Except(vmkeys).ToList();
            if (vmOnly.Count() > 0 || viewOnly.Count() > 0)
            {
                Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Mentési inkonzisztenciát találtunk. Megpróbáljuk megszüntetni", Logger.LogType.Information);
                viewConfig.WorkbookAdapters.ForEach(a =>
                {
                    var vmToRemove = new List<ChartingViewModel.PersistencyAdapter>();
                    foreach (var chartingVmAdapter in a.Charts)
                    {
                        Guid guid;
                        if (Guid.TryParse(chartingVmAdapter.PersistencyId, out guid) && vmOnly.Contains(guid))
                        {
                            vmToRemove.Add(chartingVmAdapter);
                        }
                    }

                    a.Charts = a.Charts.Except(vmToRemove).ToList();
                });

                foreach (Guid viewKeyToRemove in viewOnly)
                {
                    viewConfig.ViewContent.RemoveLayout(viewKeyToRemove);
                }

                Logger.Instance.Log(ModelResources.Logger_Group_Cloud + " Inkonzisztens elemek kitörölve.", Logger.LogType.Information);
            }

            return dataStreamHelpers;
        }
    }
}
