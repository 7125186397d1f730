/*
 * Event data that carries a serialized result string together with the name of the strategy it
 * belongs to.
 */
using System;

namespace Markers.View.Charting.UserControls.Controls
{
    public class StrategyRefreshedEventArgs : EventArgs
    {
        /// <summary>
        /// Get or set SerializeResult
        /// </summary>
        public string SerializeResult { get; set; }
        public string StrategyName { get; set; }

        public StrategyRefreshedEventArgs(string serializeResult, string strategyName)
        {
            this.SerializeResult = serializeResult;
            this.StrategyName = strategyName;
        }
    }
}
