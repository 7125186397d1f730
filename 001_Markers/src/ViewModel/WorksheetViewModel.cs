/*
 * Holds one worksheet's child view models (charts, trades, offers, RSS readers and three kinds of
 * summaries) in separate collections keyed by each child's PersistencyId Guid. The Add and Remove
 * methods check that key first and report through their bool result whether anything changed.
 * UpdateAdapter and RestoreFromAdapter map the whole tree to and from a nested PersistencyAdapter,
 * one adapter per child, grouped in lists by kind. ResetListeners and RestoreListeners detach the
 * children from a MainViewModel and attach them to one.
 */
using System;
using System.Collections.Generic;
using Markers.Model;
using Markers.Persistency;
using Markers.ViewModel.Infrastructure.Resources;
using Markers.View.Charting.Extensions;

namespace Markers.ViewModel
{
    public class WorksheetViewModel : MarkersViewModel, IPersistencyAdapterProvider<WorksheetViewModel.PersistencyAdapter>
    {
        
        #region Fields
        protected string title;
        #endregion


        #region Construction
        public WorksheetViewModel()
        {
            // The adapter exists from construction on, so UpdateAdapter can fill it without a null
            // check; RestoreFromAdapter reads whatever adapter has been assigned here.
            Adapter = new PersistencyAdapter();
        }


        public PersistencyAdapter Adapter { get; set; }
        #endregion

        #region Properties
        public string Title 
        { 
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }          
            }
        }
        #endregion

        #region Pubic Methods

        /// <summary>
        /// The serialized form of a worksheet: its title, plus one list of child adapters per kind,
        /// each marked with SerializationTarget. Offers use the per-item adapter type, while trades
        /// and the top and worst summaries use the filterable one.
        /// </summary>
        public class PersistencyAdapter : MarkersViewModel.PersistencyAdapter
        {
            [SerializationTarget]
            public List<ChartingViewModel.PersistencyAdapter> Charts { get; set; }
            [SerializationTarget]
            public List<SummaryViewModel.PersistencyAdapter> Summaries { get; set; }
            [SerializationTarget]
            public List<FilterableViewModel.PersistencyAdapter> SummariesTop10 { get; set; }
            [SerializationTarget]
            public List<FilterableViewModel.PersistencyAdapter> SummariesWorst10 { get; set; }
            [SerializationTarget]
            public List<PerItemViewModel.PersistencyAdapter> Offers { get; set; }
            [SerializationTarget]
            public List<FilterableViewModel.PersistencyAdapter> Trades { get; set; }
            [SerializationTarget]
            public List<MarkersViewModel.PersistencyAdapter> RSS { get; set; }
            [SerializationTarget]
            public string Title { get; set; }
            /// <summary>
            /// Every list starts empty rather than null, which UpdateAdapter needs because it calls
            /// Clear on each list without checking.
            /// </summary>
            public PersistencyAdapter()
            {
                Charts = new List<ChartingViewModel.PersistencyAdapter>();
                Offers = new List<PerItemViewModel.PersistencyAdapter>();
                Trades = new List<FilterableViewModel.PersistencyAdapter>();
                RSS = new List<MarkersViewModel.PersistencyAdapter>();
                Summaries = new List<SummaryViewModel.PersistencyAdapter>();
                SummariesTop10 = new List<FilterableViewModel.PersistencyAdapter>();
                SummariesWorst10 = new List<FilterableViewModel.PersistencyAdapter>();
            }
        }

        /// <summary>
        /// Seven collections, one per child kind. Contains and Remove take the PersistencyId Guid
        /// as the key, so two children of the same kind cannot share an id.
        /// </summary>
        private KeyedViewModelCollection<ChartingViewModel> chartingViewModels = 
            new KeyedViewModelCollection<ChartingViewModel>();
        
        private KeyedViewModelCollection<OffersViewModel> offersViewModels = 
            new KeyedViewModelCollection<OffersViewModel>();

        private KeyedViewModelCollection<SummaryViewModel> summariesViewModels = 
            new KeyedViewModelCollection<SummaryViewModel>();

        private KeyedViewModelCollection<SummaryTop10ViewModel> summariesTop10ViewModels =
            new KeyedViewModelCollection<SummaryTop10ViewModel>();

        private KeyedViewModelCollection<SummaryWorst10ViewModel> summariesWorst10ViewModels =
            new KeyedViewModelCollection<SummaryWorst10ViewModel>();

        private KeyedViewModelCollection<TradesViewModel> tradesViewModels = 
            new KeyedViewModelCollection<TradesViewModel>();

        private KeyedViewModelCollection<RssReaderViewModel> rssViewModels = 
            new KeyedViewModelCollection<RssReaderViewModel>();

        /// <summary>
        /// Checks the worksheet's own id first, then each collection in a fixed order (charts,
        /// trades, summaries, top, worst, offers, RSS), and returns the first match. It returns
        /// null when no child has the id.
        /// </summary>
        internal MarkersViewModel TryGetContentViewModel(Guid persistencyId)
        {
            if (PersistencyId == persistencyId)
            {
                return this;
            }
            if (chartingViewModels.Contains(persistencyId))
            {
                return chartingViewModels[persistencyId];
            }
            if (tradesViewModels.Contains(persistencyId))
            {
                return tradesViewModels[persistencyId];
            }
            if (summariesViewModels.Contains(persistencyId))
            {
                return summariesViewModels[persistencyId];
            }
            if (summariesTop10ViewModels.Contains(persistencyId))
            {
                return summariesTop10ViewModels[persistencyId];
            }
            if (summariesWorst10ViewModels.Contains(persistencyId))
            {
                return summariesWorst10ViewModels[persistencyId];
            }
            if (offersViewModels.Contains(persistencyId))
            {
                return offersViewModels[persistencyId];
            }
            if (rssViewModels.Contains(persistencyId))
            {
                return rssViewModels[persistencyId];
            }

            return null;
        }

        /// <summary>
        /// Returns false and leaves the stored child in place when a chart with the same
        /// PersistencyId already exists; for example, adding a second instance with an existing
        /// Guid changes nothing.
        /// </summary>
        public bool AddCharting(ChartingViewModel vm)
        {
            if (chartingViewModels.Contains(vm.PersistencyId) == false)
            {
                chartingViewModels.Add(vm);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The check is made on the id, but removal passes the instance itself to the collection.
        /// </summary>
        public bool RemoveCharting(ChartingViewModel vm)
        {
            if (chartingViewModels.Contains(vm.PersistencyId))
            {
                chartingViewModels.Remove(vm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes by key, so the caller needs only the Guid, not the view model instance.
        /// </summary>
        public bool RemoveCharting(Guid id)
        {
            if (chartingViewModels.Contains(id))
            {
                chartingViewModels.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as AddCharting: a duplicate PersistencyId gives false and no change.
        /// </summary>
        public bool AddSummary(SummaryViewModel vm)
        {
            if (summariesViewModels.Contains(vm.PersistencyId) == false)
            {
                summariesViewModels.Add(vm);
                return true;
            }

            return false;
        }

        public bool AddSummaryTop10(SummaryTop10ViewModel vm)
        {
            if (summariesTop10ViewModels.Contains(vm.PersistencyId) == false)
            {
                summariesTop10ViewModels.Add(vm);
                return true;
            }

            return false;
        }

        public bool AddSummaryWorst10(SummaryWorst10ViewModel vm)
        {
            if (summariesWorst10ViewModels.Contains(vm.PersistencyId) == false)
            {
                summariesWorst10ViewModels.Add(vm);
                return true;
            }

            return false;
        }

        public bool RemoveSummary(SummaryViewModel vm)
        {
            if (summariesViewModels.Contains(vm.PersistencyId))
            {
                summariesViewModels.Remove(vm);
                return true;
            }
            return false;
        }

        public bool RemoveSummary(Guid id)
        {
            if (summariesViewModels.Contains(id))
            {
                summariesViewModels.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Top and worst summaries can be removed only by Guid; there is no overload that takes the
        /// instance.
        /// </summary>
        public bool RemoveSummaryTop10(Guid id)
        {
            if (summariesTop10ViewModels.Contains(id))
            {
                summariesTop10ViewModels.Remove(id);
                return true;
            }
            return false;
        }

        public bool RemoveSummaryWorst10(Guid id)
        {
            if (summariesWorst10ViewModels.Contains(id))
            {
                summariesWorst10ViewModels.Remove(id);
                return true;
            }
            return false;
        }

        public bool AddTrades(TradesViewModel vm)
        {
            if (tradesViewModels.Contains(vm.PersistencyId) == false)
            {
                tradesViewModels.Add(vm);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The cast removes through ICollection&lt;TradesViewModel&gt;, by item, after the key
        /// check on the instance's id.
        /// </summary>
        public bool RemoveTrades(TradesViewModel vm)
        {
            if (tradesViewModels.Contains(vm.PersistencyId))
            {
                ((ICollection<TradesViewModel>)tradesViewModels).Remove(vm);
                return true;
            }
            return false;
        }

        public bool RemoveTrades(Guid persistencyId)
        {
            if (tradesViewModels.Contains(persistencyId))
            {
                tradesViewModels.Remove(persistencyId);
                return true;
            }
            return false;
        }

        public bool AddOffers(OffersViewModel vm)
        {
            if (offersViewModels.Contains(vm.PersistencyId) == false)
            {
                offersViewModels.Add(vm);
                return true;
            }

            return false;
        }

        public bool RemoveOffers(OffersViewModel vm)
        {
            if (offersViewModels.Contains(vm.PersistencyId))
            {
                ((ICollection<OffersViewModel>)offersViewModels).Remove(vm);
                return true;
            }
            return false;
        }

        public bool RemoveOffers(Guid id)
        {
            if (offersViewModels.Contains(id))
            {
                offersViewModels.Remove(id);
                return true;
            }
            return false;
        }

        public bool AddRSS(RssReaderViewModel vm)
        {
            if (rssViewModels.Contains(vm.PersistencyId) == false)
            {
                rssViewModels.Add(vm);
                return true;
            }

            return false;
        }

        public bool RemoveRSS(RssReaderViewModel vm)
        {
            if (rssViewModels.Contains(vm.PersistencyId))
            {
                ((ICollection<RssReaderViewModel>)rssViewModels).Remove(vm);
                return true;
            }
            return false;
        }

        public bool RemoveRSS(Guid id)
        {
            if (rssViewModels.Contains(id))
            {
                rssViewModels.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the adapter from the current state. Each child first refreshes its own adapter,
        /// and then that adapter object is added to the worksheet's list for its kind, so the lists
        /// always match the collections.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Title = Title;
            // The Guid is stored as a string; RestoreFromAdapter parses it back with the Guid
            // constructor.
            Adapter.PersistencyId = PersistencyId.ToString();

            // Each list is cleared first, so removed children vanish and repeated saves do not
            // duplicate entries.
            Adapter.Charts.Clear();
            foreach (var viewModel in chartingViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.Charts.Add(viewModel.Adapter);
            }

            Adapter.Trades.Clear();
            foreach (var viewModel in tradesViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.Trades.Add(viewModel.Adapter);
            }

            Adapter.Summaries.Clear();
            foreach (var viewModel in summariesViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.Summaries.Add(viewModel.Adapter);
            }

            Adapter.SummariesTop10.Clear();
            foreach (var viewModel in summariesTop10ViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.SummariesTop10.Add(viewModel.Adapter);
            }

            Adapter.SummariesWorst10.Clear();
            foreach (var viewModel in summariesWorst10ViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.SummariesWorst10.Add(viewModel.Adapter);
            }

            Adapter.Offers.Clear();
            foreach (var viewModel in offersViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.Offers.Add(viewModel.Adapter);
            }

            Adapter.RSS.Clear();
            foreach (var viewModel in rssViewModels)
            {
                viewModel.UpdateAdapter();
                Adapter.RSS.Add(viewModel.Adapter);
            }
        }

        /// <summary>
        /// Replaces all children with new view models built from the adapter lists. Each child is
        /// given its stored adapter and restores itself before it is added. The children built here
        /// are not subscribed to anything; RestoreListeners attaches them.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            // The Guid constructor throws if the stored id is null or not in a valid Guid format,
            // and it does so before any collection is touched.
            PersistencyId = new Guid(Adapter.PersistencyId);
            // On restore the title goes through the HtmlDecode extension, while UpdateAdapter
            // writes Title unchanged.
            Title = Adapter.Title.HtmlDecode();

            // The collection is cleared even when the adapter list is null or empty, so a restore
            // never keeps children from an earlier state.
            offersViewModels.Clear(); 
            // Lists may be null here, because a deserialized adapter does not have to pass through
            // the constructor that fills them in.
            if (Adapter.Offers != null && Adapter.Offers.Count > 0)
            {
                foreach (var adapter in Adapter.Offers)
                {
                    var viewModel = new OffersViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    offersViewModels.Add(viewModel);
                }
            }

            chartingViewModels.Clear();
            if (Adapter.Charts != null && Adapter.Charts.Count > 0)
            {
                foreach (var adapter in Adapter.Charts)
                {
                    var viewModel = new ChartingViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    chartingViewModels.Add(viewModel);
                }
            }

            tradesViewModels.Clear();
            if (Adapter.Trades != null && Adapter.Trades.Count > 0)
            {
                foreach (var adapter in Adapter.Trades)
                {
                    var viewModel = new TradesViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    tradesViewModels.Add(viewModel);
                }
            }

            summariesViewModels.Clear();
            if (Adapter.Summaries != null && Adapter.Summaries.Count > 0)
            {
                foreach (var adapter in Adapter.Summaries)
                {
                    var viewModel = new SummaryViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    summariesViewModels.Add(viewModel);
                }
            }

            summariesTop10ViewModels.Clear();
            if (Adapter.SummariesTop10 != null && Adapter.SummariesTop10.Count > 0)
            {
                foreach (var adapter in Adapter.SummariesTop10)
                {
                    var viewModel = new SummaryTop10ViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    summariesTop10ViewModels.Add(viewModel);
                }
            }

            summariesWorst10ViewModels.Clear();
            if (Adapter.SummariesWorst10 != null && Adapter.SummariesWorst10.Count > 0)
            {
                foreach (var adapter in Adapter.SummariesWorst10)
                {
                    var viewModel = new SummaryWorst10ViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    summariesWorst10ViewModels.Add(viewModel);
                }
            }

            rssViewModels.Clear();
            if (Adapter.RSS != null && Adapter.RSS.Count > 0)
            {
                foreach (var adapter in Adapter.RSS)
                {
                    var viewModel = new RssReaderViewModel();
                    viewModel.Adapter = adapter;
                    viewModel.RestoreFromAdapter();
                    rssViewModels.Add(viewModel);
                }
            }
        }

        /// <summary>
        /// Summaries, trades and charts are unsubscribed, and offers lose their broadcaster. RSS
        /// readers are not touched by this method or by RestoreListeners.
        /// </summary>
        internal void ResetListeners(MainViewModel vm)
        {
            foreach (var viewModel in summariesViewModels)
            {
                viewModel.Unsubscribe();
            }

            foreach (var viewModel in summariesTop10ViewModels)
            {
                viewModel.Unsubscribe();
            }

            foreach (var viewModel in summariesWorst10ViewModels)
            {
                viewModel.Unsubscribe();
            }

            foreach (var viewModel in tradesViewModels)
            {
                viewModel.Unsubscribe();
            }

            foreach (var viewModel in chartingViewModels)
            {
                viewModel.Unsubscribe();
            }

            // Offers are detached by clearing their Broadcaster reference instead of calling
            // Unsubscribe.
            foreach (var viewModel in offersViewModels)
            {
                viewModel.Broadcaster = null;
            }
        }

        /// <summary>
        /// Mirrors ResetListeners: the same kinds are subscribed to the given MainViewModel, and
        /// each offer gets it as its Broadcaster.
        /// </summary>
        internal void RestoreListeners(MainViewModel vm)
        {
            foreach (var viewModel in summariesViewModels)
            {
                viewModel.Subscribe(vm);
            }

            foreach (var viewModel in summariesTop10ViewModels)
            {
                viewModel.Subscribe(vm);
            }

            foreach (var viewModel in summariesWorst10ViewModels)
            {
                viewModel.Subscribe(vm);
            }

            foreach (var viewModel in tradesViewModels)
            {
                viewModel.Subscribe(vm);
            }

            foreach (var viewModel in chartingViewModels)
            {
                viewModel.Subscribe(vm);
            }

            foreach (var viewModel in offersViewModels)
            {
                viewModel.Broadcaster = vm;
            }
        }

        /// <summary>
        /// Returns the live collection, not a copy, so items added through it skip the duplicate
        /// check in AddTrades.
        /// </summary>
        public KeyedViewModelCollection<TradesViewModel> GetTradesViewModels()
        {
            return tradesViewModels;
        }
        #endregion
    }
}
