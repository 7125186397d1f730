/*
 * An RSI strategy indicator with a second period, Period2, registered as a dependency property
 * with a default of 2. The constructor takes Period and Period2 from the first RSI settings entry,
 * if there is one. Update recomputes all points with RSI.CalculateAll or merges the newest point
 * from RSI.CalculateLast. The adapter methods copy both periods to and from Adapter.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;
using StockDataCollection = Markers.Compatibility.Charting.OrderedStockDataCollection;
using System.Windows;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyRSI : StrategyIndicator
    {
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register(
            "Period2", typeof(decimal), typeof(StrategyRSI), new UIPropertyMetadata(new decimal(2), OnPropertyChanged));

        public decimal Period2
        {
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        public StrategyRSI(StockDataCollection itemSource)
            : base(itemSource)
        {
            // Set default params
            IndicatorDefaultSettings settings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == IndicatorType.RSI);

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
                Values = RSI.CalculateAll(ItemsSource, Period, Period2);
            }
            else
            {
                var newIndicatorData = RSI.CalculateLast(ItemsSource, Period, Period2);

                if (newIndicatorData != null)
                {
                    // A null from CalculateLast leaves Values untouched. A matching DateTime
                    // refreshes the last point in place, and a new DateTime adds a point, so the
                    // end of the list holds at most one point per timestamp.
                    if (newIndicatorData.DateTime == Values[Values.Count - 1].DateTime)
                        Values[Values.Count - 1] = newIndicatorData;
                    else
                        Values.Add(newIndicatorData);
                }
            }
        }

        /// <summary>
        /// UpdateAdapter and RestoreFromAdapter must copy the same parameters, or a restore would
        /// leave one value out of step with Adapter.
        /// </summary>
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
