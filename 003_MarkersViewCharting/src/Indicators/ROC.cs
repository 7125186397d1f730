/*
 * Computes the rate of change of the closing price over Period bars, as a fraction, with one point
 * per bar.
 */
using System.Linq;
using System.Windows;
using Markers.Compatibility.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;

namespace Markers.View.Charting.Indicators
{
    internal class ROC : IndicatorSeries
    {
        public ROC(ChartPanel host) : base(host, null)
        {
            InitLineTypes(new SeriesLineType[1]);
            var settings = DefaultSettings.Instance.IndicatorsDefaultSettings
                .FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (settings != null)
            {
                BaseLineWidth = settings.BaseLineWidth;
                Color = settings.Color;
                Period = settings.Period;
            }
        }

        /// <summary>
        /// Every call rebuilds values from scratch. Bars before index Period get null; later ones
        /// get close[i] / close[i - Period] - 1. For example, Period 10 with closes of 110 and 100
        /// gives 0.1.
        /// </summary>
        public override void Update(bool isHistoricalUpdate = true)
        {
            values.Clear();

            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
            {
                return;
            }

            decimal? roc = null;
            for (int i = 0; i < osd.Count; i++)
            {
                if ((decimal)i - Period > -1)
                {
                    roc = osd[i].Close / osd[(int)((decimal)i - Period)].Close - 1;
                }

                IndicatorSeries.AddValue(osd[i].Date, roc, values);
            }

            base.Update();
        }
    }
}
