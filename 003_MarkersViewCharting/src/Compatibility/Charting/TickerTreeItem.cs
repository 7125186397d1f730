using System.Collections.ObjectModel;
using Markers.Base;

namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// A node of the ticker tree shown by the views: a group with children, or an instrument.
    /// </summary>
    public class TickerTreeItem
    {
        public int Id { get; set; }
        public string TickerName { get; set; }
        public string FullName { get; set; }
        public InstrumentType Type { get; set; }
        public ObservableCollection<TickerTreeItem> Children { get; private set; }

        public TickerTreeItem()
        {
            Children = new ObservableCollection<TickerTreeItem>();
        }

        public void Add(TickerTreeItem child)
        {
            Children.Add(child);
        }
    }
}
