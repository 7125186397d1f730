using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting
{
    /// <summary>
    /// Shows a tree of markets and instruments by name. Double-clicking an instrument raises
    /// TickerTreeMouseDoubleClick; an instrument can also be dragged (as its TickerTreeItem) onto a
    /// chart.
    /// </summary>
    public partial class TickerTree : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<TickerTreeItem>), typeof(TickerTree),
                new UIPropertyMetadata(null));

        /// <summary>
        /// The top nodes of the tree, e.g. the Children of one branch of the view model's ticker tree.
        /// </summary>
        [Category("Markers Settings")]
        public IEnumerable<TickerTreeItem> ItemsSource
        {
            get { return (IEnumerable<TickerTreeItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public event EventHandler<TickerTreeEventArgs> TickerTreeMouseDoubleClick;

        private Point dragStart;

        public TickerTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Instruments are the nodes without children; a group node only opens or closes.
        /// </summary>
        private static TickerTreeItem GetInstrument(object item)
        {
            var ticker = item as TickerTreeItem;
            return ticker != null && ticker.Children.Count == 0 ? ticker : null;
        }

        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TickerTreeItem ticker = GetInstrument(treeView.SelectedItem);
            if (ticker == null)
            {
                return;
            }
            var handler = TickerTreeMouseDoubleClick;
            if (handler != null)
            {
                handler(this, new TickerTreeEventArgs { SelectedTicker = ticker });
            }
            e.Handled = true;
        }

        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// A drag starts once the pointer has moved the system drag distance with the button down.
        /// </summary>
        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(null) - dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            TickerTreeItem ticker = GetInstrument(treeView.SelectedItem);
            if (ticker != null)
            {
                DragDrop.DoDragDrop(treeView, ticker, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
    }
}
