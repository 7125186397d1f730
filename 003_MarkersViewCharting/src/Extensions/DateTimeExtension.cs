/*
 * Converts a DateTime's clock time into numbered slots within its day (quarter hours, tenths of an
 * hour, minutes) and its date into a week number, reading only the hour and minute for the slots
 * so seconds are ignored.
 */
using System;
using System.Globalization;

namespace Markers.View.Charting.Extensions
{
    public static class DateTimeExtension
    {
        public static int QuarterHourOfDay(this DateTime dateTime)
        {
            int hour = dateTime.Hour;
            int quarterhour = QuarterOfHour(dateTime);
            // Quarters are 1-based, so 00:00 gives 1, 09:40 gives 36 + 3 = 39 and 23:59 gives 92 +
            // 4 = 96.
            return (hour * 4) + quarterhour;
        }

        public static int SixthHourOfDay(this DateTime dateTime)
        {
            int hour = dateTime.Hour;
            int sixthhour = SixthOfHour(dateTime);
            return (hour * 6) + sixthhour;
        }

        public static int MinuteOfDay(this DateTime dateTime)
        {
            int hour = dateTime.Hour;
            int minute = dateTime.Minute;
            // Unlike the two slot methods this count is 0-based: 00:00 gives 0 and 23:59 gives
            // 1439.
            return (hour * 60) + minute;
        }

        private static int SixthOfHour(DateTime dateTime)
        {
            return (dateTime.Minute / 10) + 1;
        }

        private static int QuarterOfHour(DateTime dateTime)
        {
            return (dateTime.Minute / 15) + 1;
        }

        public static int YearOfWeek(this DateTime dateTime)
        {
            // Week 1 is the week holding January 1, with weeks starting on Monday in the current
            // UI culture's calendar, so a short first week counts and late December can reach week
            // 53 or 54.
            return CultureInfo.CurrentUICulture.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }
    }
}
