/*
 * Computes CCI over a price collection with one Period taken from the stored CCI defaults. A
 * historical update rebuilds Values, and a live update merges one latest value.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyCCI : StrategyIndicator
    {
        public StrategyCCI(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == IndicatorType.CCI);
            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = CCI.CalculateAll(ItemsSource, Period);
            }
            else
            {
                IndicatorData indicatorValue = CCI.CalculateLast(ItemsSource, Period);
                // Null means there is nothing to add. A value with a matching DateTime replaces
                // the last entry, and a newer one is appended. Values must already be non-empty,
                // so a historical Update comes first.
                if (indicatorValue != null)
                {
                    if (indicatorValue.DateTime == this.Values[Values.Count - 1].DateTime)
                    {
                        this.Values[Values.Count - 1] = indicatorValue;
                    }
                    else
                    {
                        this.Values.Add(indicatorValue);
                    }
                }
            }
        }
    }
}
