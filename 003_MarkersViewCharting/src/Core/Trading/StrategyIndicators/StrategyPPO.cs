/*
 * Wraps the PPO calculation, which takes three periods: Period from the base plus Period2 and
 * Period3, registered with defaults 30 and 9. All three are read from the stored PPO defaults when
 * present and are copied in the same order to and from Adapter. Update either recomputes the full
 * series or merges the single newest value into the end of Values.
 */
using System.Linq;
using System.Windows;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyPPO : StrategyIndicator
    {
        /// <summary>
        /// The default of 30 holds only until the constructor finds stored PPO settings or
        /// RestoreFromAdapter runs.
        /// </summary>
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register("Period2", typeof(decimal), typeof(StrategyPPO), new UIPropertyMetadata((decimal)30, OnPropertyChanged));
        public decimal Period2
        {
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        public static readonly DependencyProperty Period3Property = DependencyProperty.Register("Period3", typeof(decimal), typeof(StrategyPPO), new UIPropertyMetadata((decimal)9, OnPropertyChanged));
        public decimal Period3
        {
            get { return (decimal)GetValue(Period3Property); }
            set { SetValue(Period3Property, value); }
        }

        public StrategyPPO(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            // Takes the first PPO entry. When one exists, all three periods are overwritten
            // together, so a stored entry replaces every registered default at once.
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == Base.IndicatorType.PPO);
            if (settings != null)
            {
                Period = settings.Period;
                Period2 = settings.Period2;
                Period3 = settings.Period3;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = PPO.CalculateAll(ItemsSource, Period, Period2, Period3);
            }
            else
            {
                IndicatorData indicatorValue = PPO.CalculateLast(ItemsSource, Period, Period2, Period3);
                // A null result leaves the series alone. A value with the same DateTime as the
                // last entry replaces it, and a newer one is appended. For example, with the last
                // entry at 10:05, a 10:05 result updates it and a 10:06 result extends Values.
                // Values must be non-empty.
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
        /// Must stay in step with RestoreFromAdapter so that all three periods round-trip through
        /// Adapter unchanged.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Period = this.Period;
            Adapter.Period2 = this.Period2;
            Adapter.Period3 = this.Period3;
        }

        public override void RestoreFromAdapter()
        {
            this.Period = Adapter.Period;
            this.Period2 = Adapter.Period2;
            this.Period3 = Adapter.Period3;
        }
    }
}
