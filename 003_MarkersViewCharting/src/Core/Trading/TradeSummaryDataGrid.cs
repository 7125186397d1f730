/*
 * A DataGrid that raises Sorted, passing the same arguments, after the base OnSorting has run, and
 * only when there are subscribers.
 */
using System;
using System.Windows.Controls;

namespace Markers.View.Charting.Core.Trading
{
  internal class TradeSummaryDataGrid : DataGrid
  {
    public event EventHandler<DataGridSortingEventArgs> Sorted;

    protected override void OnSorting(DataGridSortingEventArgs eventArgs)
    {
      base.OnSorting(eventArgs);
      if (this.Sorted == null)
        return;
      this.Sorted((object) this, eventArgs);
    }
  }
}
