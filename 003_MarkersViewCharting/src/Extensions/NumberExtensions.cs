/*
 * Formats prices with a fixed-point digit count chosen from the value's size, so larger magnitudes
 * show fewer decimals. Each public PricingFormat overload asks the private GetFormat for its own
 * numeric type, then formats with the current culture. FloorToIncrement separately snaps a value
 * down to a multiple of a step.
 */
using System;

namespace Markers.View.Charting.Extensions
{
    public static class NumberExtensions
    {
        public static string PricingFormat(this double d)        {
            return d.ToString(d.GetFormat());
        }
        public static string PricingFormat(this decimal d)
        {
            return d.ToString(d.GetFormat());
        }
        public static string PricingFormat(this float f, bool isTickerCurrency)
        {
            return f.ToString(f.GetFormat(isTickerCurrency));
        }
        /// <summary>
        /// Positive values with isTickerCurrency get more decimals: 50f gives "F4", so "50.0000",
        /// against "F2", so "50.00", without it. Negative values ignore the flag, for example -50
        /// gives "F2".
        /// </summary>
        private static string GetFormat(this float d, bool isTickerCurrency)
        {
            if (d < 0)
            {
                if (d < -1000)
                    return "F0";
                if (d < -100)
                    return "F1";
                if (d < -10)
                    return "F2";
            
                return "F3";
            }
            if (isTickerCurrency)
            {
                if (d < 100)
                    return "F4";
                if (d < 1000)
                    return "F2";
                return "F0";
            }
            if (d < 100)
                return "F2";
            if (d < 1000)
                return "F1";
            return "F0";
        }
        private static string GetFormat(this decimal d)
        {
            if (d < 0)
            {
                if (d < -10000)
                    return "F0";
                if (d < -1000)
                    return "F1";
                if (d < -100)
                    return "F2";
                if (d < -10)
                    return "F3";

                return "F4";
            }
            // The leading zeros are plain decimal literals (10, 100, 1000). Example: 1234.5678m is
            // below 10000 but not 1000, so "F2" gives "1234.57". Values from -10 up to 0 get "F4".
            if (d < 00010)
                return "F5";
            if (d < 00100)
                return "F4";
            if (d < 01000)
                return "F3";
            if (d < 10000)
                return "F2";
            if (d < 100000)
                return "F1";
            return "F0";
        }
        /// <summary>
        /// Uses the same thresholds as the decimal version, so a double and a decimal of equal
        /// value format alike.
        /// </summary>
        private static string GetFormat(this double d)
        {
            if (d < 0)
            {
                if (d < -10000)
                    return "F0";
                if (d < -1000)
                    return "F1";
                if (d < -100)
                    return "F2";
                if (d < -10)
                    return "F3";

                return "F4";
            }
            if (d < 00010)
                return "F5";
            if (d < 00100)
                return "F4";
            if (d < 01000)
                return "F3";
            if (d < 10000)
                return "F2";
            if (d < 100000)
                return "F1";
            return "F0";
        }
        /// <summary>
        /// Scales by 10^digits, then truncates to a whole number of increments. Example: d=1.237,
        /// digits=2, increment=0.05 gives o=123.7 and min=5, so n=24 and the result is 1.2. The int
        /// cast truncates toward zero, so -1.237 becomes -1.2, not -1.25.
        /// </summary>
        public static double FloorToIncrement(this double d, int digits, double increment)
        {
            double power = Math.Pow(10, digits);
            double o = d * power;
            double min = increment * power;
            var n = (int) (o/min);
            return n * min / power;
        }
    }
}
