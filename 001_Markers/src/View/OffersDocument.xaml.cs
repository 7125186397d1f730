/*
 * Shows one instrument's order book as a bids grid and an asks grid, bound to an OffersViewModel.
 * Every load applies the default offers font and the view model's grid-line setting. The first
 * load also subscribes to the view model's property changes, finds the window's tab label text
 * blocks and saves their original brush. From then on, label colour follows
 * IsVisibleIndicativePrice: red while it is true, the saved brush otherwise. Context-menu actions
 * open further views subscribed to this book's broadcaster.
 */
namespace Markers.View
{
   using System;
   using System.Windows;
   using Divelements.SandDock;
   using Markers.ViewModel;
   using System.Windows.Media;
    using System.Windows.Controls;
    using Markers.View.Charting.UserControls;
   using Markers.View.Charting;
   using Markers.Extensions;

   public partial class OffersDocument : MarkersDocumentWindow
   {
      public OffersDocument()
      {
         InitializeComponent();

         this.Loaded += this.OffersDocument_Loaded;
      }

      /// <summary>
      /// Set by the view-model constructor, then replaced from DataContext on every Loaded.
      /// </summary>
      protected internal OffersViewModel viewModel;

      #region Contructors

      public OffersDocument(DockSite site)
         : this()
      {
         this.DockSite = site;
      }

      public OffersDocument(DockSite site, OffersViewModel vm)
         : this(site)
      {
         this.Guid = vm.PersistencyId;
         this.DataContext = vm;
         this.viewModel = vm;
      }

      #endregion


      void viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "IsVisibleIndicativePrice")
         {
            // Queued on the UI dispatcher because the notification may arrive off the UI thread.
            this.Dispatcher.BeginInvoke(new Action(RefreshForeground));
         }
      }

      void RefreshForeground()
      {
         // Label lookups can fail, so nothing is recoloured unless both labels and the saved brush
         // exist.
         if (tb != null && tbSelected != null && tbForeground != null)
         {
            if (viewModel.IsVisibleIndicativePrice == true)
            {
               tb.Foreground = new SolidColorBrush(Colors.Red);
               tbSelected.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
               tb.Foreground = tbForeground;
               tbSelected.Foreground = tbForeground;
            }
         }
      }

      private TextBlock tb;
      private TextBlock tbSelected;
      private Brush tbForeground;

      /// <summary>
      /// Loaded can fire repeatedly for one window; this flag keeps the subscription and label
      /// lookup to one pass.
      /// </summary>
      private bool isFirstLoad = true;
      void OffersDocument_Loaded(object sender, RoutedEventArgs e)
      {
         // DataContext must be an OffersViewModel here, since the next lines dereference it.
         this.viewModel = this.DataContext as OffersViewModel;

         this.FontFamily = DefaultSettings.Instance.OffersFontFamily;
         this.FontSize = DefaultSettings.Instance.OffersFontSize;

         this.SetIsVisibleGridLine(this.viewModel.IsVisibleGridLine);

         if (this.isFirstLoad)
         {
            // Hooked here once, for a new book (whose view model the XAML made) and a restored one alike: changes are
            // the only trigger for recolouring the tab label after it has loaded.
            this.viewModel.PropertyChanged += this.viewModel_PropertyChanged;

            // Both labels are searched by part name beneath the parent, scoped to this tab's text.
            this.tbSelected = this.Parent.TryFindChild<TextBlock>("PART_LabelSelected", this.TabText);
            this.tb = this.Parent.TryFindChild<TextBlock>("Label", this.TabText);

            if (this.tb != null)
            {
               // Captured before any recolour, so it is the colour restored when the indicative
               // flag clears.
               this.tbForeground = this.tb.Foreground;
            }
            RefreshForeground();

            this.isFirstLoad = false;
         }
      }

      private void MenuItem_Click(object sender, RoutedEventArgs e)
      {
         // Uses the view model's current instrument, not a grid row; with none, the menu does
         // nothing.
         var selectedItem = this.viewModel.MarketItem;

         if (selectedItem == null)
            return;

         var o = (ContextMenuOption)(sender as System.Windows.Controls.MenuItem).Tag;
         var newVm = this.ActivateContextMenuItem(selectedItem, o);

         (newVm as IListenerViewModel).Subscribe(this.viewModel.Broadcaster);
      }

      public void SetIsVisibleGridLine(bool isVisible)
      {
         if (isVisible)
         {
            this.bidsGrid.GridLinesVisibility = DataGridGridLinesVisibility.All;
            this.asksGrid.GridLinesVisibility = DataGridGridLinesVisibility.All;
         }
         else
         {
            this.bidsGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;
            this.asksGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;
         }
         // Writing back lets the next Loaded reapply the same choice.
         this.viewModel.IsVisibleGridLine = isVisible;
      }

      public bool GetIsVisibleGridLine()
      {
         // Only the bids grid is read, since SetIsVisibleGridLine keeps both grids in step.
         if (this.bidsGrid.GridLinesVisibility == DataGridGridLinesVisibility.All)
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
         var win = new OfferBookSettingsWindow(this);

         win.ShowDialog();
      }
   }
}
