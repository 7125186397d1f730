using System;
using System.Collections.Generic;
using Markers.Base;

namespace Markers.Model
{
    /// <summary>
    /// The bars of one interval that were stored or replaced.
    /// </summary>
    public class StockDataUpdatedEventArgs : EventArgs
    {
        public StockDataUpdatedEventArgs(Interval interval, IEnumerable<StockData> changeSet)
        {
            Interval = interval;
            ChangeSet = changeSet;
        }

        public Interval Interval { get; private set; }

        public IEnumerable<StockData> ChangeSet { get; private set; }
    }
}
