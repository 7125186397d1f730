/*
 * Shows a dockable document window whose data grid lists summary items, colours each row by
 * suspension and trend, and offers a context menu that opens further views for the ticker behind
 * the selected row. Rows are matched to tickers by Id through the view model's StockMarketItems,
 * which both menu handlers read from the viewModel field. That field is set by the full
 * constructor and set again from DataContext when the window loads, so both handlers depend on a
 * SummaryTop10ViewModel being in place by then. Views opened from the menu are linked to the same
 * Broadcaster the view model holds.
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
    /// Interaction logic for SummaryTop10Document.xaml
    /// </summary>
    public partial class SummaryTop10Document : MarkersDocumentWindow
    {
        /// <summary>
        /// Identifies the <see cref="SuspendedItemBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SuspendedItemBrushProperty = DependencyProperty.Register("SuspendedItemBrush", typeof(Brush), typeof(SummaryTop10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.Gray)));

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
        public static readonly DependencyProperty TrendBrushIncreasingProperty = DependencyProperty.Register("TrendBrushIncreasing", typeof(Brush), typeof(SummaryTop10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.LightGreen)));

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
        public static readonly DependencyProperty TrendBrushStagnatingProperty = DependencyProperty.Register("TrendBrushStagnating", typeof(Brush), typeof(SummaryTop10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.LightYellow)));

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
        public static readonly DependencyProperty TrendBrushDecreasingProperty = DependencyProperty.Register("TrendBrushDecreasing", typeof(Brush), typeof(SummaryTop10Document), new System.Windows.UIPropertyMetadata(new SolidColorBrush(Colors.LightCoral)));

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
        /// Read by the menu handlers for StockMarketItems and Broadcaster; the Loaded handler
        /// replaces it with whatever DataContext holds, or null if DataContext is not a
        /// SummaryTop10ViewModel.
        /// </summary>
        protected SummaryTop10ViewModel viewModel;

        #region Constructors

        public SummaryTop10Document()
        {
            InitializeComponent();
            Loaded += SummaryTop10Document_Loaded;

            // These overwrite the registered default colours of three brushes with application
            // settings, while SuspendedItemBrush keeps its gray default unless set elsewhere.
            TrendBrushIncreasing = DefaultSettings.Instance.TradeListFontUpColor;
            TrendBrushDecreasing = DefaultSettings.Instance.TradeListFontDownColor;
            TrendBrushStagnating = DefaultSettings.Instance.TradeListFontStagColor;

        }

        public SummaryTop10Document(Divelements.SandDock.DockSite site)
            : this()
        {
            DockSite = site;
        }

        /// <summary>
        /// Chains through the site constructor to the parameterless one, so the XAML, the Loaded
        /// hook and the brushes are set up before the view model's id and DataContext are applied.
        /// </summary>
        public SummaryTop10Document(Divelements.SandDock.DockSite site, SummaryTop10ViewModel vm)
            : this(site)
        {
            Guid = vm.PersistencyId;
            DataContext = vm;

            viewModel = vm;
        }

        #endregion Constructors

        #region Event handlers

        void SummaryTop10Document_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = DataContext as SummaryTop10ViewModel;
            // Clearing the selection means the menu handlers find no selected item and do nothing
            // until a row is picked.
            summaryGrid.UnselectAll();
        }

        private void Trends_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            object dataContext = e.Row.DataContext;
            
            // Suspension is checked first, so a suspended SummaryItem gets SuspendedItemBrush even
            // if it also reports a trend.
            if( dataContext is SummaryItem && (dataContext as SummaryItem).IsSuspended)
            {
                e.Row.Foreground = SuspendedItemBrush;
                return;
            }

            if(dataContext is ITrendProvider)
            {
                switch(((ITrendProvider)dataContext).Trend)
                {
                    // A trend other than the three listed leaves the row's foreground unchanged
                    // rather than falling through to black.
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

            // Reached only by items that are neither trend providers nor suspended summary items.
            e.Row.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SummaryItem selectedItem = summaryGrid.SelectedItem as SummaryItem;
            if (selectedItem == null)
                return;

            // The first ticker with a matching Id is used; with no match the click is ignored.
            TickerItem tickerEntity = viewModel.StockMarketItems.FirstOrDefault(i => i.Id == selectedItem.Id);
            if (tickerEntity == null)
                return;

            // The direct cast requires the clicked MenuItem's Tag to hold a ContextMenuOption.
            ContextMenuOption option = (ContextMenuOption)(sender as MenuItem).Tag;

            var model = ActivateContextMenuItem(tickerEntity, option);
            
			// A model that is an IListenerViewModel is subscribed and never reaches the
			// OffersViewModel branch; any other model is left unconnected.
			if (model is IListenerViewModel) (model as IListenerViewModel).Subscribe(viewModel.Broadcaster);
            else if (model is OffersViewModel) (model as OffersViewModel).Broadcaster = viewModel.Broadcaster;
        }


		private void ContextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			
			// IsVisibleChanged is raised both when the menu opens and when it closes, so this runs
			// on each.
			if (sender is ContextMenu)
			{
				SummaryItem selectedItem = summaryGrid.SelectedItem as SummaryItem;
				// With no selection or no matching ticker, the two entries keep whatever
				// visibility they had last.
				if (selectedItem == null )
					return;

				TickerItem tickerEntity = viewModel.StockMarketItems.FirstOrDefault(i => i.Id == selectedItem.Id);
				if (tickerEntity == null)
					return;

				// Investment instruments hide both the trades and offers entries; every other
				// instrument type shows them.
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
