/*
 * Moving-average helpers for indicator series built from a price list. Each Calculate method
 * returns one entry per input bar and returns an empty list for null or empty input.
 * GetValuesOfDimension and AddValues move a column between such lists and IndicatorData rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Markers.View.Charting.Series;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Indicators {
    public abstract class MABasedSeries: IndicatorSeries {
        public MABasedSeries(ChartPanel host)
            : base(host, null) {
        }

        /// <summary>
        /// Simple average of the last period inputs ending at each bar. It is null until a full
        /// window exists, and null when any input in the window is null, because lifted addition
        /// gives null. With period 3, [1, 2, 3, 4] gives [null, null, 2, 3].
        /// </summary>
        protected static List<decimal?> CalculateMVA(decimal period, List<decimal?> source) {
            List<decimal?> result = new List<decimal?>();
            if (source == null || source.Count == 0)
                return result;

            for (int i = 0; i < source.Count; ++i) {
                decimal? value = null;
                int start = (int)(i - period + 1);
                if (start > -1) {
                    value = 0;
                    for (int j = start; j < i + 1; ++j) {
                        value += source[j];
                    }

                    if (value != null)
                        value = value / period;
                }

                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// The first result is always 0, and alpha = 2 / (period + 1), so period 3 gives 0.5. With
        /// that alpha, [10, 20, 30] gives [0, 15, 22.5]. Inputs are read through .Value, so a null
        /// entry throws.
        /// </summary>
        protected static List<decimal?> CalculateEMA(decimal period, List<decimal?> source) {
            List<decimal?> result = new List<decimal?>();
            if (source == null || source.Count == 0)
                return result;
            result.Add(0);

            decimal currentValue = 0;
            decimal alpha = (decimal)(2 / (1 + (double)period));
            for (int i = 0; i < source.Count - 1; ++i) {
                currentValue = i == 0 ?
                    source[i + 1].Value * alpha + source[i].Value * (1 - alpha) :
                    source[i + 1].Value * alpha + currentValue * (1 - alpha);
                result.Add(currentValue);
            }

            return result;
        }

        /// <summary>
        /// The newest input in a window weighs period and the oldest weighs 1, each divided by 1 +
        /// 2 + ... + period (6 for period 3). Bars before a full window yield 0, not null. With
        /// period 3, [1, 2, 3] gives (1 + 4 + 9) / 6 ≈ 2.33 at the third bar.
        /// </summary>
        protected static List<decimal?> CalculateWMA(decimal period, List<decimal?> source) {
            List<decimal?> result = new List<decimal?>();

            if (source == null || source.Count == 0)
                return result;

            int sum = 0;
            for (int i = 1; i < period + 1; ++i) {
                sum += i;
            }

            for (int i = 0; i < source.Count; ++i) {
                int index = 0;
                decimal value = 0;

                if (i - period + 1 > -1) {
                    for (int j = (int)(i - period + 1); j < i + 1; ++j) {
                        index++;
                        value += source[j].Value * index / sum;
                    }
                }

                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// Takes the i-th value of every row, in row order.
        /// </summary>
        protected static List<decimal?> GetValuesOfDimension(int i, List<IndicatorData> datas) {
            return (from value in datas
                    select value.Values[i]).ToList<decimal?>();
        }

        /// <summary>
        /// Appends list[i] to row i, so datas needs at least list.Count rows.
        /// </summary>
        protected static void AddValues(List<decimal?> list, List<IndicatorData> datas) {
            for (int i = 0; i < list.Count; ++i) {
                datas[i].Values.Add(list[i]);
            }
        }
    }
}
