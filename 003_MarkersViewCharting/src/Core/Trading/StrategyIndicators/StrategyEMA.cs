/*
 * Runs the EMA calculation with the inherited Period and MVAType. Values is either replaced in
 * full or gets the newest value merged into its tail.
 */
using System.Linq;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyEMA : StrategyBaseMA
    {
        public StrategyEMA(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            // Only Period is read from the stored EMA defaults. MVAType is left as it is.
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == Base.IndicatorType.EMA);
            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = EMA.CalculateAll(ItemsSource, Period, MVAType);
            }
            else
            {
                IndicatorData indicatorValue = EMA.CalculateLast(ItemsSource, Period, MVAType);
                // Skipped on null. A value with a matching DateTime replaces the last entry, and
                // otherwise it is appended. A prior historical Update is needed so that the last
                // entry exists.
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
