using System;
using Markers.View.Charting.Core.Trading;

namespace Markers.View.Charting
{
    /// <summary>
    /// Asks for the strategy of a chart to be saved to the strategy list.
    /// </summary>
    public class StrategySaveRequestEventArgs : EventArgs
    {
        public Strategy Strategy { get; set; }

        public StrategySaveRequestEventArgs(Strategy strategy)
        {
            Strategy = strategy;
        }
    }
}
