using System.Collections.Generic;
using Markers.View.Charting.Core.Trading;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// The strategy's saved settings and its conditions' delete, the parts of the chart work that load under Mono
    /// (the chart, panel and drawing classes hold WPF types).
    /// </summary>
    public class StrategyTests
    {
        /// <summary>
        /// MainWindow saves a chart's strategy to the strategy tree, and puts a saved one on a chart, through Copy:
        /// every setting comes over, and no condition, filter or stop line object is shared, so later changes on the
        /// chart leave the saved strategy alone.
        /// </summary>
        [Fact]
        public void CopyIsADeepCopyOfEverySavedSetting()
        {
            var saved = SavedValues.Filled<Strategy.PersistencyAdapter>();
            var copy = Strategy.PersistencyAdapter.Copy(saved);
            SavedValues.AssertEqual(saved, copy, distinct: true);
        }

        /// <summary>
        /// A condition row's delete button calls OnDelete; Strategy removes the Deleted event's sender from its
        /// condition lists, so the event must come once, with the condition itself as sender.
        /// </summary>
        [Fact]
        public void ConditionDeleteReportsTheConditionItself()
        {
            var condition = new StrategyShapeItem(null);
            var senders = new List<object>();
            condition.Deleted += (sender, e) => senders.Add(sender);

            condition.OnDelete();

            Assert.Same(condition, Assert.Single(senders));
        }
    }
}
