/*
 * A TRIX strategy indicator with a second period, Period2, that defaults to 26. The constructor
 * takes Period2, along with Period, from the first TRIX settings entry when there is one. Update
 * either recomputes all points through TRIX.CalculateAll or merges the newest point from
 * TRIX.CalculateLast into Values. The adapter methods copy both periods to and from Adapter.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;
using StockDataCollection = Markers.Compatibility.Charting.OrderedStockDataCollection;
using System.Windows;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyTRIX : StrategyIndicator
    {
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register(
            "Period2", typeof (decimal), typeof (StrategyTRIX), new UIPropertyMetadata(new decimal(26), OnPropertyChanged));

        public decimal Period2
        {
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        public StrategyTRIX(StockDataCollection itemSource)
            : base(itemSource)
        {
            // Set default params
            IndicatorDefaultSettings settings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == IndicatorType.TRIX);

            if (settings != null)
            {
                Period = settings.Period;
                Period2 = settings.Period2;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = TRIX.CalculateAll(ItemsSource, Period, Period2);
            }
            else
            {
                var newIndicatorData = TRIX.CalculateLast(ItemsSource, Period, Period2);

                if (newIndicatorData != null)
                {
                    // The new point replaces the last one when both have the same DateTime and is
                    // appended otherwise: with the last point at 10:05, a new point at 10:05
                    // overwrites it and one at 10:06 grows Values by one. A null result changes
                    // nothing.
                    if (newIndicatorData.DateTime == Values[Values.Count - 1].DateTime)
                        Values[Values.Count - 1] = newIndicatorData;
                    else
                        Values.Add(newIndicatorData);
                }
            }
        }

        public override void UpdateAdapter()
        {
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
        }

        public override void RestoreFromAdapter()
        {
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
        }
    }
}
