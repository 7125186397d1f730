/*
 * A Stochastic strategy indicator with three periods and a StochasticType as dependency
 * properties, defaulting to 5 for Period2, 3 for Period3 and Fast for StochasticType. The
 * constructor takes all four values from the first Stochastic settings entry when one exists. The
 * class also owns three scratch lists, and it passes them to both Stochastic.CalculateAll and
 * Stochastic.CalculateLast. Whatever one call leaves in those lists is therefore available to the
 * next call on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;
using StockDataCollection = Markers.Compatibility.Charting.OrderedStockDataCollection;
using System.Windows;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyStochastic : StrategyIndicator
    {
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register(
            "Period2", typeof (decimal), typeof (StrategyStochastic), new UIPropertyMetadata(new decimal(5), OnPropertyChanged));

        public static readonly DependencyProperty Period3Property = DependencyProperty.Register(
            "Period3", typeof (decimal), typeof (StrategyStochastic), new UIPropertyMetadata(new decimal(3), OnPropertyChanged));

        public static readonly DependencyProperty StochasticTypeProperty = DependencyProperty.Register(
            "StochasticType", typeof (StochasticType), typeof (StrategyStochastic), new UIPropertyMetadata(StochasticType.Fast, OnPropertyChanged));

        /// <summary>
        /// The readonly modifier fixes only these references; the list contents can change between
        /// calls, and no other member of this class touches them.
        /// </summary>
        private readonly List<decimal> minMinTmp = new List<decimal>();
        private readonly List<decimal> maxMaxTmp = new List<decimal>();
        private readonly List<decimal?> kList = new List<decimal?>();

        public decimal Period2
        {
            get { return (decimal)GetValue(Period2Property); }
            set { SetValue(Period2Property, value); }
        }

        public decimal Period3
        {
            get { return (decimal)GetValue(Period3Property); }
            set { SetValue(Period3Property, value); }
        }

        public StochasticType StochasticType
        {
            get { return (StochasticType)GetValue(StochasticTypeProperty); }
            set { SetValue(StochasticTypeProperty, value); }
        }

        public StrategyStochastic(StockDataCollection itemSource)
            : base(itemSource)
        {
            // Set default params
            IndicatorDefaultSettings settings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == IndicatorType.Stochastic);

            if (settings != null)
            {
                Period = settings.Period;
                Period2 = settings.Period2;
                Period3 = settings.Period3;
                StochasticType = settings.StochasticType;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                // The historical call and later live calls receive the same three lists, so
                // whatever CalculateAll leaves in them is what CalculateLast sees.
                Values = Stochastic.CalculateAll(ItemsSource, Period, Period2, Period3, StochasticType,
                                                 minMinTmp, maxMaxTmp, kList);
            }
            else
            {
                var newIndicatorData = Stochastic.CalculateLast(ItemsSource, Period, Period2, Period3, StochasticType,
                                                                minMinTmp, maxMaxTmp, kList);

                if (newIndicatorData != null)
                {
                    // A point with the same DateTime as the last one replaces it, and a later
                    // point is appended. The live path expects Values to be non-empty, so a
                    // historical update must run first.
                    if (newIndicatorData.DateTime == Values[Values.Count - 1].DateTime)
                        Values[Values.Count - 1] = newIndicatorData;
                    else
                        Values.Add(newIndicatorData);
                }
            }
        }

        /// <summary>
        /// Keep this method and RestoreFromAdapter in step: each copies Period, Period2, Period3
        /// and StochasticType, one in each direction.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Period = Period;
            Adapter.Period2 = Period2;
            Adapter.Period3 = Period3;
            Adapter.StochasticType = StochasticType;
        }

        public override void RestoreFromAdapter()
        {
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
            Period3 = Adapter.Period3;
            StochasticType = Adapter.StochasticType;
        }
    }
}
