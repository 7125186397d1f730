/*
 * Keeps the ADX series for a price collection in Values. A historical update computes it from
 * scratch, and a live update changes only its tail. The three decimal lists are passed to both
 * calculations and kept between calls, so the live path works from what the full pass left in
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyADX : StrategyIndicator
    {
        /// <summary>
        /// These working lists last as long as this object and are passed to CalculateAll and
        /// CalculateLast alike, so their contents carry over from one Update to the next.
        /// </summary>
        private readonly List<decimal> tmpTr = new List<decimal>();
        private readonly List<decimal> tmpDmUp = new List<decimal>();
        private readonly List<decimal> tmpDmDown = new List<decimal>();

        public StrategyADX(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == Base.IndicatorType.ADX);
            if (settings != null)
            {
                Period = settings.Period;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = Markers.View.Charting.Indicators.ADX.CalculateAll(ItemsSource, Period, tmpTr, tmpDmUp, tmpDmDown);
            }
            else
            {
                var values = Markers.View.Charting.Indicators.ADX.CalculateLast(ItemsSource, Period, tmpTr, tmpDmUp, tmpDmDown);
                foreach (var indicatorValue in values)
                {
                    // Each returned value either overwrites the last entry when its DateTime
                    // matches or is appended. For example, if Values ends at 10:05 and the results
                    // are for 10:05 and 10:06, the first replaces and the second appends. Values
                    // needs at least one entry before this runs.
                    if (this.Values[Values.Count - 1].DateTime == indicatorValue.DateTime)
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
