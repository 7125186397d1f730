/*
 * Wraps the ATR calculation for a price collection, holding its period and ATR variant as
 * dependency properties that are seeded from the stored ATR defaults. Update either rebuilds
 * Values in full or merges the latest results into its tail. One true-range list is passed to both
 * calculations and kept between calls. UpdateAdapter and RestoreFromAdapter copy the same two
 * settings out to Adapter and back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.Compatibility.Charting;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyATR : StrategyIndicator
    {
        /// <summary>
        /// The plain (Normal) ATR is the default when no stored ATR settings override it.
        /// </summary>
        public static readonly DependencyProperty ATRTypeProperty = DependencyProperty.Register("ATRType", typeof(ATRType), typeof(StrategyATR), new UIPropertyMetadata(ATRType.Normal, OnPropertyChanged));
        public ATRType ATRType
        {
            get { return (ATRType)GetValue(ATRTypeProperty); }
            set { SetValue(ATRTypeProperty, value); }
        }

        /// <summary>
        /// Shared by CalculateAll and CalculateLast for the whole life of the object, so a live
        /// update builds on the list that the last full pass filled.
        /// </summary>
        private readonly List<decimal> trList = new List<decimal>();

        public StrategyATR(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            // Only the first stored ATR entry is used. With none, Period and ATRType keep their
            // defaults.
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == IndicatorType.ATR);
            if (settings != null)
            {
                Period = settings.Period;
                ATRType = settings.ATRType;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = ATR.CalculateAll(ItemsSource, Period, ATRType, trList);
            }
            else
            {
                var values = ATR.CalculateLast(ItemsSource, Period, ATRType, trList);
                foreach (var indicatorValue in values)
                {
                    // A result with the same DateTime as the last entry replaces it, and a newer
                    // one is appended. Several results may arrive, and each one is compared with
                    // whatever is last at that moment. Indexing at Count - 1 needs Values to be
                    // non-empty, so a historical Update must come first.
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

        /// <summary>
        /// Pushes both settings to Adapter. RestoreFromAdapter reads the same two back, so any
        /// setting added here must be added there too.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Period = Period;
            Adapter.ATRType = ATRType;
        }

        public override void RestoreFromAdapter()
        {
            Period = Adapter.Period;
            ATRType = Adapter.ATRType;
        }
    }
}
