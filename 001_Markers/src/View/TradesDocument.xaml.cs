namespace Markers.View
{
   using System;
   using System.Linq;
   using System.Windows.Controls;
   using System.Windows.Media;
   using System.Collections.Specialized;
   using System.Windows;

   using Divelements.SandDock;
   using Markers.View.Charting.UserControls;
   using ChartingTickerItem = Markers.Compatibility.Charting.TickerItem;
   using Markers.ViewModel;
   using Markers.Model;
   using Markers.Base;

   public partial class TradesDocument : MarkersDocumentWindow
   {
      /// <summary>
      /// View model whose Values, filter, brushes and column orders this panel reads and writes; it
      /// is set by the constructor and again from DataContext on every Loaded.
      /// </summary>
      protected internal TradesViewModel viewModel;

      #region Contructors

      public TradesDocument()
      {
         InitializeComponent();

         // Insert code required on object creation below this point.
         this.Loaded +=new RoutedEventHandler(TradesDocument_Loaded);

         // Rows are recycled by the grid, so a trend colour must be cleared on unload or a reused
         // row keeps the previous trade's background.
         this.tradesGrid.UnloadingRow += new EventHandler<DataGridRowEventArgs>(this.Trends_UnloadingRow);
      }

      public TradesDocument(DockSite site) : this()
      {
         this.DockSite = site;
      }

      public TradesDocument(DockSite site, TradesViewModel vm)
         : this(site)
      {
         this.Guid = vm.PersistencyId;
         this.DataContext = vm;
         this.viewModel = vm;
         // Loaded also subscribes to this same collection, so a panel built through this
         // constructor runs the handler twice for each change.
         this.viewModel.Values.CollectionChanged += new NotifyCollectionChangedEventHandler(this.FlatTrades_CollectionChanged);
      }

      #endregion


      #region Events

      void TradesDocument_Loaded(object sender, RoutedEventArgs e)
      {
         // DataContext wins over the constructor argument; if it is not a TradesViewModel the
         // lines below throw on the null.
         this.viewModel = this.DataContext as TradesViewModel;
         this.viewModel.Values.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.FlatTrades_CollectionChanged);
         // Column order is applied before the grid is shown, so the saved order replaces the XAML
         // order.
         this.RestoreColumnOrder();
         this.SetIsVisibleGridLine(this.viewModel.IsVisibleGridLine);
         this.tradesGrid.FontFamily = this.viewModel.FontFamily;
         this.tradesGrid.FontSize = this.viewModel.FontSize;

         // Leaves no row selected on load, because a selection would make later collection changes
         // scroll to it in ascending order.
         this.tradesGrid.UnselectAll();
      }

      private void Trends_UnloadingRow(object sender, DataGridRowEventArgs e)
      {
         e.Row.Background = this.tradesGrid.RowBackground;
      }

      private void Trends_LoadingRow(object sender, DataGridRowEventArgs e)
      {
         object dataItem = e.Row.DataContext;

         // Only items that report a trend get coloured; a trend outside the three cases leaves the
         // row's current background as it is.
         if (dataItem is ITrendProvider)
         {
            ITrendProvider itemToProvideInfoForForeground = (ITrendProvider)dataItem;

            if (this.viewModel != null)
            {
               switch (itemToProvideInfoForForeground.Trend)
               {
                  case Trend.Decreasing:
                     e.Row.Background = this.viewModel.TrendBrushDecreasing;
                     break;
                  case Trend.Stagnating:
                     e.Row.Background = this.viewModel.TrendBrushStagnating;
                     break;
                  case Trend.Increasing:
                     e.Row.Background = this.viewModel.TrendBrushIncreasing;
                     break;
               }
            }
         }
         else
         {
            e.Row.Background = this.tradesGrid.RowBackground;
         }
      }

      /// <summary>
      /// Event fires every time the TradesGrid is scrolled sets the scroll offset properties.
      /// </summary>
      private void TradesGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         // Cached because the collection handler needs the last known position and has no scroll
         // event of its own.
         this.tradesGridScrollOffset = e.VerticalOffset;
         this.tradesGridScrollViewport = e.ViewportHeight;
      }

      protected double tradesGridScrollOffset;
      protected double tradesGridScrollViewport;

      #endregion

      #region Members

      /// <summary>
      /// This event Fires every time the number of items in the collection changes. When Trades are added
      /// Or the collection is refreshed. If the user is currently viewing the new Trades it 
      /// automatically scrolls the grid into the new items view.
      /// </summary>
      private void FlatTrades_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         // The previous count is compared against the offset, so oldTradesCount must only be
         // updated at the end of this handler.
         int tradesCount = this.viewModel.Values.Count;
         int gridOffset = (int)this.tradesGridScrollOffset;

         if (tradesCount > 0)
         {
            // The order comes from global defaults, not from this panel's view model, so every
            // trades panel follows the same setting.
            var order = DefaultSettings.Instance.TradesOrder;

            // if the scroll is in view of the new Trades automatically scroll down.
            if (order == Base.ListingOrder.Normal ? gridOffset >= this.oldTradesCount - this.tradesGridScrollViewport : gridOffset <= this.tradesGridScrollViewport)
            {
               // Normal puts new trades at the bottom: follow them when the offset is within one
               // viewport of the old end, e.g. 100 old rows, viewport 20, offset 85 scrolls.
               // Reversed puts them at the top: follow only when the offset is within one
               // viewport of the top.
               this.tradesGrid.UpdateLayout();
               this.tradesGrid.ScrollIntoView(this.viewModel.Values[order == Base.ListingOrder.Normal ? tradesCount - 1 : 0]);
            }
            else if (order == Base.ListingOrder.Reversed && this.tradesGrid.SelectedItem != null)
            {
               // Scroll into view selected item for FIFO.
               this.tradesGrid.UpdateLayout();
               this.tradesGrid.ScrollIntoView(this.tradesGrid.SelectedItem);
            }
         }

         // Recorded even when the collection is empty, so the next check compares against zero.
         this.oldTradesCount = tradesCount;
      }

      /// <summary>
      /// Handles the Click event of the MenuItem control.
      /// </summary>
      private void MenuItem_Click(object sender, RoutedEventArgs e)
      {
         // Every menu item must carry a ContextMenuOption in its Tag; any other tag makes this
         // cast throw.
         var tag = (ContextMenuOption)(sender as MenuItem).Tag;

         if (tag == ContextMenuOption.TickerFilter)
         {
            var tickerFilterWindow = new TickerFilterWindow(TickerFilterWindow.TickerFilterWindowType.Trades);
            tickerFilterWindow.DataContext = this.viewModel;
            // The dialog edits a copy, so a cancelled dialog leaves the live filter untouched.
            tickerFilterWindow.Filter = this.viewModel.Filter.ToList();
            var result = tickerFilterWindow.ShowDialog();
            if (result.HasValue && result.Value)
            {
               this.viewModel.Filter.ResetRange(tickerFilterWindow.Filter);
            }

            return;
         }

         var selectedItem = this.tradesGrid.SelectedItem as Trade;

         if (selectedItem == null)
            return;

         // The instrument is looked up by Id among the view model's market items rather than taken
         // from the trade, so links open only for instruments still listed there.
         var selectedInstrument = this.viewModel.StockMarketItems.FirstOrDefault(i => i.Id == selectedItem.StockMarketItem.Id);

         if (selectedInstrument == null) return;

         var newVm = this.ActivateContextMenuItem(selectedInstrument, tag);

         // Listener panels subscribe to the shared broadcaster, while an offers panel is handed it
         // directly.
         if (newVm is IListenerViewModel)
            (newVm as IListenerViewModel).Subscribe(this.viewModel.Broadcaster);
         else if (newVm is OffersViewModel)
            (newVm as OffersViewModel).Broadcaster = this.viewModel.Broadcaster;
      }

      public void SetIsVisibleGridLine(bool isVisible)
      {
         if (isVisible)
         {
            this.tradesGrid.GridLinesVisibility = DataGridGridLinesVisibility.All;
         }
         else
         {
            this.tradesGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;
         }
         this.viewModel.IsVisibleGridLine = isVisible;
      }

      public bool GetIsVisibleGridLine()
      {
         if (this.tradesGrid.GridLinesVisibility == DataGridGridLinesVisibility.All)
         {
            return true;
         }
         else
         {
            return false;
         }
      }

      private void SettingsShow_Click(object sender, RoutedEventArgs e)
      {
         var win = new TradeListSettingsWindow(this);

         win.ShowDialog();
      }

      /// <summary>
      /// Sets the column display index based on the order in the view model stored from the 
      /// ColumnDisplayIndexChanged event.
      /// </summary>
      private void RestoreColumnOrder()
      {
         if (this.viewModel.ColumnOrders != null)
         {
            foreach (var order in this.viewModel.ColumnOrders.OrderBy(i => i.Index))
            {
               // Columns are matched by header text, so renaming a header drops its saved position
               // silently.
               var col = this.tradesGrid.Columns.FirstOrDefault(i => order.ColumnName == i.Header.ToString());
               if (col != null)
               {
                  col.DisplayIndex = order.Index;
               }
            }
         }
      }

      /// <summary>
      /// Stores the current column display order in the View model to be serialized.
      /// </summary>
      private void TradesGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
      {
         // Every reorder replaces the whole list, keeping one entry per column with its current
         // DisplayIndex.
         this.viewModel.ColumnOrders = new System.Collections.Generic.List<FilterableViewModel.ColumnOrder>();
         foreach (var col in this.tradesGrid.Columns)
         {
            this.viewModel.ColumnOrders.Add(new FilterableViewModel.ColumnOrder() { ColumnName = col.Header.ToString(), Index = col.DisplayIndex });
         }
      }

      /// <summary>
      /// Sets the old trades count Used to determine if the grid should be automatically scrolled into view.
      /// </summary>
      protected int oldTradesCount;

      #endregion
   }
}
