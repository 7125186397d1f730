/*
 * A MACD strategy indicator that holds three periods and a moving-average type as WPF dependency
 * properties and keeps its computed points in Values. The constructor replaces the registered
 * defaults with the values from the first MACD entry in the default settings. Update then either
 * recomputes every point through MACD.CalculateAll or merges only the newest point from
 * MACD.CalculateLast. UpdateAdapter and RestoreFromAdapter copy the same four parameters to and
 * from Adapter, in opposite directions.
 */
using System.Linq;
using Markers.Base;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.UserControls;
using StockDataCollection = Markers.Compatibility.Charting.OrderedStockDataCollection;
using System.Windows;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public class StrategyMACD : StrategyIndicator
    {
        /// <summary>
        /// The registered defaults (26 for Period2, 9 for Period3, Normal for MACDType) hold only
        /// when no settings entry is found; a change of value invokes OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty Period2Property = DependencyProperty.Register(
            "Period2", typeof (decimal), typeof (StrategyMACD), new UIPropertyMetadata(new decimal(26), OnPropertyChanged));

        public static readonly DependencyProperty Period3Property = DependencyProperty.Register(
            "Period3", typeof(decimal), typeof(StrategyMACD), new UIPropertyMetadata(new decimal(9), OnPropertyChanged));

        public static readonly DependencyProperty MACDTypeProperty = DependencyProperty.Register(
            "MACDType", typeof(MAType), typeof(StrategyMACD), new UIPropertyMetadata(MAType.Normal, OnPropertyChanged));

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

        public MAType MACDType
        {
            get { return (MAType)GetValue(MACDTypeProperty); }
            set { SetValue(MACDTypeProperty, value); }
        }

        public StrategyMACD(StockDataCollection itemSource)
            : base(itemSource)
        {
            // Set default params
            IndicatorDefaultSettings settings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == IndicatorType.MACD);

            if (settings != null)
            {
                Period = settings.Period;
                Period2 = settings.Period2;
                Period3 = settings.Period3;
                MACDType = settings.MACDType;
            }
        }

        public override void Update(bool isHistoricalUpdate = true)
        {
            if (isHistoricalUpdate)
            {
                Values = MACD.CalculateAll(ItemsSource, Period, Period2, Period3, MACDType);
            }
            else
            {
                var newIndicatorData = MACD.CalculateLast(ItemsSource, Period, Period2, Period3, MACDType);

                if (newIndicatorData != null)
                {
                    // A point with the same DateTime as the last stored one replaces it, and any
                    // other point is appended: with the last point at 10:05, a new point at 10:05
                    // overwrites it and one at 10:06 adds a point. This indexing expects Values to
                    // hold a point already, so a historical update has to run first.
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
            Adapter.Period3 = Period3;
            Adapter.MACDType = MACDType;
        }

        public override void RestoreFromAdapter()
        {
            Period = Adapter.Period;
            Period2 = Adapter.Period2;
            Period3 = Adapter.Period3;
            MACDType = Adapter.MACDType;
        }
    }
}
