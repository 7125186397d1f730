/*
 * Wraps the SAR calculation with Period and a decimal Period2, both seeded from the stored SAR
 * defaults. Update rebuilds Values in full or merges one latest value into its tail. UpdateAdapter
 * and RestoreFromAdapter copy the two settings out to Adapter and back.
 */
using System.Linq;
using System.Windows;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategySAR : StrategyIndicator
    {
        /// <summary>
        /// Registered as decimal with a default of 0.2, a fractional value that stored SAR settings
        /// replace when present.
        /// </summary>
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register("Period2", typeof(decimal), typeof(StrategySAR), new UIPropertyMetadata((decimal)0.2, OnPropertyChanged));
        public decimal Period2
        {
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        public StrategySAR(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == Base.IndicatorType.SAR);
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
                Values = SAR.CalculateAll(ItemsSource, Period, Period2);
            }
            else
            {
                IndicatorData indicatorValue = SAR.CalculateLast(ItemsSource, Period, Period2);
                // Null is skipped. A value whose DateTime equals the last entry's replaces that
                // entry, and any other is appended. Indexing the last entry needs at least one
                // value from an earlier historical Update.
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

        /// <summary>
        /// Paired with RestoreFromAdapter, which reads the same two settings back in the same
        /// order.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Period = this.Period;
            Adapter.Period2 = this.Period2;
        }

        public override void RestoreFromAdapter()
        {
            this.Period = Adapter.Period;
            this.Period2 = Adapter.Period2;
        }
    }
}
