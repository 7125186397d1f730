/*
 * A StrategyBaseMA subclass whose Values come from WMA, passing Period and the MVAType held by the
 * base class; only Period is read from the first WMA settings entry.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;
using StockDataCollection = Markers.Compatibility.Charting.OrderedStockDataCollection;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyWMA : StrategyBaseMA
    {
        public StrategyWMA(StockDataCollection itemSource)
            : base(itemSource)
        {
            // Set default params
            IndicatorDefaultSettings settings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == IndicatorType.WMA);

            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = WMA.CalculateAll(ItemsSource, Period, MVAType);
            }
            else
            {
                var newIndicatorData = WMA.CalculateLast(ItemsSource, Period, MVAType);

                if (newIndicatorData != null)
                {
                    // A point with the last point's DateTime overwrites it and any other point is
                    // appended. The live path needs at least one stored point, so a historical
                    // update must come first.
                    if (newIndicatorData.DateTime == Values[Values.Count - 1].DateTime)
                        Values[Values.Count - 1] = newIndicatorData;
                    else
                        Values.Add(newIndicatorData);
                }
            }
        }
    }
}
