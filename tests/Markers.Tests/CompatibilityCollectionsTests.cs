/*
 * Checks the collections under the chart data. OrderedStockDataCollection keeps bars ascending by
 * date, and a bar with an existing date replaces the old one. QuickObservableCollection's range
 * operations and its suspension each surface as one Reset. A helper records the CollectionChanged
 * actions, and optionally the property names, so each test checks the notifications as well as the
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markers.Compatibility.Charting;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// The chart data rests on these collections: bars stay ascending by date, a bar of an existing
    /// date replaces it, and a suspended collection holds its notifications back until resumed.
    /// </summary>
    public class CompatibilityCollectionsTests
    {
        /// <summary>
        /// All four prices equal close and only the day of the month varies, so two bars with the
        /// same day share a date.
        /// </summary>
        private static StockDataItem Bar(int day, decimal close)
        {
            return new StockDataItem(new DateTime(2024, 1, day), close, close, close, close, 100);
        }

        /// <summary>
        /// PropertyChanged is subscribed through the INotifyPropertyChanged interface.
        /// </summary>
        private static List<string> Record<T>(QuickObservableCollection<T> c, List<string> props = null)
        {
            var actions = new List<string>();
            c.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());
            if (props != null)
                ((System.ComponentModel.INotifyPropertyChanged)c).PropertyChanged += (s, e) => props.Add(e.PropertyName);
            return actions;
        }

        [Fact]
        public void ForceAddRangeInsertsByDateAndReplacesTheBarOfTheSameDate()
        {
            var osd = new OrderedStockDataCollection();
            var actions = Record(osd);

            osd.ForceAddRange(new[] { Bar(5, 1), Bar(1, 1) });
            osd.ForceAddRange(new[] { Bar(3, 2), Bar(5, 9), Bar(7, 2) });

            // The first call gives days 1 and 5. The second adds 3 and 7 and replaces day 5 with
            // close 9, so index 2 holds day 5 at 9, with one Reset per call.
            Assert.Equal(new[] { 1, 3, 5, 7 }, osd.Select(b => b.Date.Day));
            Assert.Equal(9, osd[2].Close);
            Assert.Equal(new[] { "Reset", "Reset" }, actions);
        }

        [Fact]
        public void ForceAddRangeNotifiesEvenWhenNothingIsAdded()
        {
            var osd = new OrderedStockDataCollection();
            var actions = Record(osd);

            osd.ForceAddRange(new StockDataItem[0]);

            Assert.Equal(new[] { "Reset" }, actions);
        }

        [Fact]
        public void RangeOperationsRaiseASingleReset()
        {
            var c = new QuickObservableCollection<int>(new[] { 1, 2 });
            var actions = Record(c);

            c.AddRange(new[] { 3, 4, 5 });
            c.RemoveRange(new[] { 1, 4 });
            c.ResetRange(c.Where(i => i > 2));

            // Trace: 1,2 plus 3,4,5 gives 1 to 5; removing 1 and 4 leaves 2,3,5; resetting to the
            // items above 2 leaves 3,5.
            Assert.Equal(new[] { 3, 5 }, c);
            Assert.Equal(new[] { "Reset", "Reset", "Reset" }, actions);
        }

        [Fact]
        public void SuspendedCollectionHoldsEventsBackAndResumesWithOneReset()
        {
            var c = new QuickObservableCollection<int>();
            var props = new List<string>();
            var actions = Record(c, props);

            c.IsSuspended = true;
            c.IsSuspended = false;
            // Suspending and resuming with no change in between raises nothing.
            Assert.Empty(actions);

            c.IsSuspended = true;
            c.Add(1);
            c.Clear();
            c.AddRange(new[] { 2, 3 });
            Assert.Empty(actions);
            Assert.Empty(props);

            c.IsSuspended = false;
            // All the held-back changes surface as one Reset, together with a Count change.
            Assert.Equal(new[] { "Reset" }, actions);
            Assert.Contains("Count", props);
            Assert.Equal(new[] { 2, 3 }, c);
        }
    }
}
