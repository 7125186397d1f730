/*
 * Holds the Bollinger settings, Period and a decimal Period2 that defaults to 2, and takes both
 * from the stored Bollinger defaults. A historical Update replaces the whole series. A live Update
 * asks for a single latest value and merges it into the tail. UpdateAdapter and RestoreFromAdapter
 * copy both settings to and from Adapter.
 */
using System.Linq;
using System.Windows;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyBollinger : StrategyIndicator
    {
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register("Period2", typeof(decimal), typeof(StrategyBollinger), new UIPropertyMetadata((decimal)2, OnPropertyChanged));
        public decimal Period2
        {
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        public StrategyBollinger(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            // Only the first matching entry is used. With none, Period2 stays at its registered 2.
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == Base.IndicatorType.Bollinger);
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
                Values = Bollinger.CalculateAll(ItemsSource, Period, Period2);
            }
            else
            {
                IndicatorData indicatorValue = Bollinger.CalculateLast(ItemsSource, Period, Period2);
                // A null result leaves Values untouched. Otherwise a value whose DateTime equals
                // the last entry's overwrites it, and any other is appended. For example, with the
                // last entry at 10:05, a result at 10:05 replaces it and one at 10:06 is added.
                // The indexing needs at least one existing entry.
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
        /// Mirrors RestoreFromAdapter, so both settings make the round trip through Adapter
        /// unchanged.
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
