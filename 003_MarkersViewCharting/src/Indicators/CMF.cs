/*
 * Computes Chaikin Money Flow as a line series. Over each Period-bar window, each bar's close
 * location ((close - low) - (high - close)) / (high - low) is weighted by volume and summed, then
 * divided by the summed volume. Update recalculates every bar on each call, whether or not the
 * update is historical.
 */
using Markers.Compatibility.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using System.Linq;

namespace Markers.View.Charting.Indicators
{
    #region CMF

    internal class CMF : IndicatorSeries
    {
        #region CMF()

        public CMF(ChartPanel host)
            : base(host, null)
        {
            InitLineTypes(SeriesLineType.MainSolid);
            IndicatorDefaultSettings ids =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(
                    c => c.Type == this.ToIndicatorType());
            if (ids != null)
            {
                BaseLineWidth = ids.BaseLineWidth;
                Color = ids.Color;
                Period = ids.Period;
            }
        }

        #endregion CMF()


        #region public override void Update(bool isHistoricalUpdate = true)

        public override void Update(bool isHistoricalUpdate = true)
        {
            values.Clear();
            OrderedStockDataCollection osd = ItemsSource;
            if (osd == null || osd.Count == 0)
            {
                return;
            }
            for (var i = 0; i < osd.Count; i++)
            {
                decimal sum = 0;
                decimal sumV = 0;

                if (i - Period + 1 > -1)
                {
                    for (var j = (int) (i - Period + 1); j < i + 1; j++)
                    {
                        // Bars with high equal to low are left out of both sums so that nothing
                        // divides by zero. For example, high 10, low 8, close 9.5 and volume 100
                        // add 50 to sum and 100 to sumV.
                        if (osd[j].High != osd[j].Low)
                        {
                            sum = sum + (osd[j].Close - osd[j].Low - (osd[j].High - osd[j].Close))/
                                  (osd[j].High - osd[j].Low)*osd[j].Volume;
                            sumV = sumV + osd[j].Volume;
                        }
                    }
                }

                decimal? val = null;

                // Null before the first full window, or when every bar in it was skipped or had
                // zero volume.
                if (sumV != 0)
                {
                    val = sum/sumV;
                }

                AddValue(osd[i].Date, val, values);
            }

            // No argument is passed, so the base class receives the default value of true.
            base.Update();
        }

        #endregion
    }

    #endregion CMF
}
