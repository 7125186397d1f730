using System;

namespace Markers.Model
{
    /// <summary>
    /// Periods of the composite bars: weeks start on Monday, months on the 1st, and the 2, 4, 6 and
    /// 8 hour slots at the start hour of the day. Week and month ends are the last tick of the
    /// period; an hourly slot ends at the start of the next one, its bars being keyed by closing time.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static DateTime StartOfWeek(this DateTime date)
        {
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        public static DateTime EndOfWeek(this DateTime date)
        {
            return date.StartOfWeek().AddDays(7).AddTicks(-1);
        }

        public static DateTime StartOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime EndOfMonth(this DateTime date)
        {
            return date.StartOfMonth().AddMonths(1).AddTicks(-1);
        }

        public static DateTime StartOf2Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 2);
        }

        public static DateTime EndOf2Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 2).AddHours(2);
        }

        public static DateTime StartOf4Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 4);
        }

        public static DateTime EndOf4Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 4).AddHours(4);
        }

        public static DateTime StartOf6Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 6);
        }

        public static DateTime EndOf6Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 6).AddHours(6);
        }

        public static DateTime StartOf8Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 8);
        }

        public static DateTime EndOf8Hourly(this DateTime date, int startHour)
        {
            return StartOfHourly(date, startHour, 8).AddHours(8);
        }

        private static DateTime StartOfHourly(DateTime date, int startHour, int hours)
        {
            DateTime first = date.Date.AddHours(startHour);
            long slots = (long)Math.Floor((date - first).TotalHours / hours);
            return first.AddHours(slots * hours);
        }
    }
}
