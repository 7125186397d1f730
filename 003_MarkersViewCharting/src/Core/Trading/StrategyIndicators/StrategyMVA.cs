/*
 * A StrategyBaseMA subclass that computes its Values with MVA, passing Period and the MVAType held
 * by the base class. Only Period is taken from the first MVA settings entry. A historical update
 * replaces all points. A live update merges the newest point from MVA.CalculateLast, replacing the
 * last point when the DateTime matches, appending otherwise, and doing nothing when the result is
 * null.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;
using StockDataCollection = Markers.Compatibility.Charting.OrderedStockDataCollection;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyMVA : StrategyBaseMA
    {
        public StrategyMVA(StockDataCollection itemSource)
            : base(itemSource)
        {
            // Set default params
            IndicatorDefaultSettings settings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == IndicatorType.MVA);

            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = MVA.CalculateAll(ItemsSource, Period, MVAType);
            }
            else
            {
                var newIndicatorData = MVA.CalculateLast(ItemsSource, Period, MVAType);

                if (newIndicatorData != null)
                {
                    if (newIndicatorData.DateTime == Values[Values.Count - 1].DateTime)
                        Values[Values.Count - 1] = newIndicatorData;
                    else
                        Values.Add(newIndicatorData);
                }
            }
        }
    }
}
