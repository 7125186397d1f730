/*
 * Backs a dockable window whose grid lists summary items, colouring rows by suspension or trend
 * and providing a context menu whose entries open further views for the selected row's ticker. It
 * follows the same pattern as SummaryTop10Document but is bound to a SummaryWorst10ViewModel. Each
 * menu handler maps the grid's selected SummaryItem to a TickerItem by Id in
 * viewModel.StockMarketItems, so the viewModel field must be set, either by the full constructor
 * or from DataContext when the window loads. Views opened from the menu share the view model's
 * Broadcaster.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.ViewModel;
using Markers.View.Charting.UserControls;


namespace Markers.View
{
    /// <summary>
    /// Interaction logic for SummaryWorst10Document.xaml
    /// </summary>
    public partial class SummaryWorst10Document : MarkersDocumentWindow
    {
        /// <summary>
        /// Identifies the <see cref="SuspendedItemBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SuspendedItemBrushProperty = DependencyProperty.Register("SuspendedItemBrush", typeof(Brush), typeof(SummaryWorst10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.Gray)));

        /// <summary>
        /// Gets or sets the suspended item brush.
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
        public Brush SuspendedItemBrush
        {
            get { return (Brush)GetValue(SuspendedItemBrushProperty); }
            set { SetValue(SuspendedItemBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TrendBrushIncreasing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrendBrushIncreasingProperty = DependencyProperty.Register("TrendBrushIncreasing", typeof(Brush), typeof(SummaryWorst10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.LightGreen)));

        /// <summary>
        /// Gets or sets the trend (increasing) brush.
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
		public Brush TrendBrushIncreasing
        {
            get { return (Brush)GetValue(TrendBrushIncreasingProperty); }
            set { SetValue(TrendBrushIncreasingProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TrendBrushStagnating"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrendBrushStagnatingProperty = DependencyProperty.Register("TrendBrushStagnating", typeof(Brush), typeof(SummaryWorst10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.LightYellow)));

        /// <summary>
        /// Gets or sets the trend (stagnating) brush.
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
		public Brush TrendBrushStagnating
        {
            get { return (Brush)GetValue(TrendBrushStagnatingProperty); }
            set { SetValue(TrendBrushStagnatingProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TrendBrushDecreasing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrendBrushDecreasingProperty = DependencyProperty.Register("TrendBrushDecreasing", typeof(Brush), typeof(SummaryWorst10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.LightCoral)));

        /// <summary>
        /// Gets or sets the trend (decreasing) brush.
        /// </summary>
        [System.ComponentModel.Category("Markers Settings")]
		public Brush TrendBrushDecreasing
        {
            get { return (Brush)GetValue(TrendBrushDecreasingProperty); }
            set { SetValue(TrendBrushDecreasingProperty, value); }
        }

        /// <summary>
        /// Set in the full constructor and reset on Loaded by an as-cast of DataContext, which
        /// yields null for any other data context type; the menu handlers use it directly.
        /// </summary>
        protected SummaryWorst10ViewModel viewModel;

        #region Constructors

        public SummaryWorst10Document()
        {
            InitializeComponent();
            Loaded += SummaryWorst10Document_Loaded;

            // Settings values replace the registered LightGreen, LightCoral and LightYellow
            // defaults; only SuspendedItemBrush keeps its registered default here.
            TrendBrushIncreasing = DefaultSettings.Instance.TradeListFontUpColor;
            TrendBrushDecreasing = DefaultSettings.Instance.TradeListFontDownColor;
            TrendBrushStagnating = DefaultSettings.Instance.TradeListFontStagColor;

        }

        public SummaryWorst10Document(Divelements.SandDock.DockSite site)
            : this()
        {
            DockSite = site;
        }

        /// <summary>
        /// Through the chained constructors, InitializeComponent, the Loaded hook, the brush
        /// settings and DockSite all run before Guid and DataContext are taken from the view model.
        /// </summary>
        public SummaryWorst10Document(Divelements.SandDock.DockSite site, SummaryWorst10ViewModel vm)
            : this(site)
        {
            Guid = vm.PersistencyId;
            DataContext = vm;

            viewModel = vm;
        }

        #endregion Constructors

        #region Event handlers

        void SummaryWorst10Document_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = DataContext as SummaryWorst10ViewModel;
            // Starting with no selected row keeps the context menu handlers inactive until the
            // user selects one.
            summaryGrid.UnselectAll();

        }

        /// <summary>
        /// Handles the grid's LoadingRow event, picking a foreground for each row from the item
        /// bound to it.
        /// </summary>
        private void Trends_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            object dataContext = e.Row.DataContext;

            // Example: a suspended SummaryItem whose trend is Increasing is drawn with
            // SuspendedItemBrush, because this test returns before the trend is read.
            if (dataContext is SummaryItem && (dataContext as SummaryItem).IsSuspended)
            {
                e.Row.Foreground = SuspendedItemBrush;
                return;
            }

            if (dataContext is ITrendProvider)
            {
                switch (((ITrendProvider)dataContext).Trend)
                {
                    // Unlisted trend values return without touching the foreground, so such rows
                    // do not get the black brush below.
                    default:
                        return;
                    case Trend.Stagnating:
                        e.Row.Foreground = TrendBrushStagnating;
                        return;
                    case Trend.Decreasing:
                        e.Row.Foreground = TrendBrushDecreasing;
                        return;
                    case Trend.Increasing:
                        e.Row.Foreground = TrendBrushIncreasing;
                        return;
                }
            }

            // A new black brush is created for each row that is neither a suspended summary item
            // nor a trend provider.
            e.Row.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SummaryItem selectedItem = summaryGrid.SelectedItem as SummaryItem;
            if (selectedItem == null)
                return;

            // Only the first TickerItem with the same Id is used; if none exists the click does
            // nothing.
            TickerItem tickerEntity = viewModel.StockMarketItems.FirstOrDefault(i => i.Id == selectedItem.Id);
            if (tickerEntity == null)
                return;

            // The sender must be a MenuItem whose Tag holds a ContextMenuOption, or the cast
            // fails.
            ContextMenuOption option = (ContextMenuOption)(sender as MenuItem).Tag;

            // The returned model decides below how it is linked to the view model's Broadcaster.
            var model = ActivateContextMenuItem(tickerEntity, option);

            // Listener view models subscribe to the Broadcaster; an OffersViewModel that is not a
            // listener gets it assigned instead; any other model is not linked.
            if (model is IListenerViewModel)
            {
                (model as IListenerViewModel).Subscribe(viewModel.Broadcaster);
            }
            else if (model is OffersViewModel)
            {
                (model as OffersViewModel).Broadcaster = viewModel.Broadcaster;
            }
        }

        private void ContextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // IsVisibleChanged is raised on both opening and closing, so the visibility updates
            // run each time.
            if (sender is ContextMenu)
            {
                SummaryItem selectedItem = summaryGrid.SelectedItem as SummaryItem;
                // If nothing is selected or no ticker matches, the trades and offers entries keep
                // their previous visibility.
                if (selectedItem == null)
                    return;

                TickerItem tickerEntity = viewModel.StockMarketItems.FirstOrDefault(i => i.Id == selectedItem.Id);
                if (tickerEntity == null)
                    return;

                // The trades and offers entries are collapsed for InstrumentType.Investment and
                // shown for every other instrument type.
                if (tickerEntity.Type == InstrumentType.Investment)
                {
                    TradesMenuItem.Visibility = Visibility.Collapsed;
                    OffersMenuItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TradesMenuItem.Visibility = Visibility.Visible;
                    OffersMenuItem.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion Event handlers
    }
}
