using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using ScheduledTrigger = Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;


namespace Fenleno.ExtensionKit.Common.Helpers
{
    /// <summary>
    /// Contains helper methods for DateTime
    /// </summary>
    public static class DateTimeHelpers
    {
        /// <summary>
        /// Set date without the need to specify time
        /// </summary>
        /// <param name="year">Year</param>
        /// <param name="month">Month</param>
        /// <param name="day">Day</param>
        /// <param name="date">Out date</param>
        /// <returns>True if the date set, else if the date is invalid</returns>
        public static bool IsDateValid(int year, int month, int day, out DateTime? date)
        {
            try
            {
                // Throws ArgumentOutOfRangeException for an impossible date such as 31 April or 29
                // February in a non-leap year, which the catch turns into false.
                date = new DateTime(year, month, day);
                return true;
            }
            catch (Exception)
            {
                date = null;
                return false;
            }
        }

        /// <summary>
        /// Quarter an hour
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime ToQuarter(this DateTime dt)
        {
            // Minutes are floored to the quarter and seconds dropped, so 10:44:59 becomes
            // 10:30:00; the hour never changes.
            if (dt.Minute < 15) return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
            else if (dt.Minute < 30) return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 15, 0);
            else if (dt.Minute < 45) return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 30, 0);
            else return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 45, 0);
        }

        /// <summary>
        /// Set the time of the given dates
        /// </summary>
        /// <param name="date"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime SetTime(this DateTime date, TimeSpan time) =>
            new DateTime(date.Year, date.Month, date.Day,
            time.Hours, time.Minutes, time.Seconds);

        /// <summary>
        /// Start of week
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="startOfWeek"></param>
        /// <returns></returns>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek = DayOfWeek.Sunday)
        {
            // Adding 7 keeps the difference non-negative before the modulo. Example: Wednesday (3)
            // with a Monday start (1) gives 2, so the result is two days back.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            // Date strips the time, so the result is always midnight of the week's first day.
            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Truncates the date down to the day given
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dayOfMonth"></param>
        /// <returns></returns>
        public static DateTime SetDayOfMonth(this DateTime dt, int dayOfMonth)
        {
            // Days past the month's end are clamped, so day 31 in February 2023 gives the 28th.
            // Zero or a negative day still throws.
            var dayOfMonthFinal = Math.Min(dayOfMonth, DateTime.DaysInMonth(dt.Year, dt.Month));
            return new DateTime(dt.Year, dt.Month, dayOfMonthFinal);
        }

        /// <summary>
        /// Returns the nth day in the month (e.g. "the third Monday in June 2008").
        /// If no such date exists, null is returned.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="week">Nth week of the month</param>
        /// <param name="weekday"></param>
        /// <returns></returns>
        public static DateTime? SetDayOfMonth(this DateTime dt, ScheduledTrigger.WeekOfMonth week, DayOfWeek weekday)
        {
            DateTime startDate = new DateTime(dt.Year, dt.Month, 1);
            DateTime endDate = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));

            // Fifth returns null in months where the weekday occurs only four times.
            switch (week)
            {
                case ScheduledTrigger.WeekOfMonth.First:
                    return GetFirstWeekday(startDate, endDate, weekday);
                case ScheduledTrigger.WeekOfMonth.Second:
                    return GetFirstWeekday(startDate, endDate, weekday, 2);
                case ScheduledTrigger.WeekOfMonth.Third:
                    return GetFirstWeekday(startDate, endDate, weekday, 3);
                case ScheduledTrigger.WeekOfMonth.Fourth:
                    return GetFirstWeekday(startDate, endDate, weekday, 4);
                case ScheduledTrigger.WeekOfMonth.Fifth:
                    return GetFirstWeekday(startDate, endDate, weekday, 5);
                case ScheduledTrigger.WeekOfMonth.Last:
                    return GetLastWeekday(startDate, endDate, weekday);
                default:
                    throw new ArgumentOutOfRangeException(nameof(week), week, null);
            }
        }

        /// <summary>
        /// Gets the first occurance of the weekday in the date range given
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="weekday">weekday to search</param>
        /// <param name="n">Nth occurance to search</param>
        /// <returns></returns>
        private static DateTime? GetFirstWeekday(DateTime startDate, DateTime endDate,
            DayOfWeek weekday, int n = 1)
        {
            // Counts down n on each match, so n=3 returns the third matching day. Null if the
            // range holds fewer than n matches.
            for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
            {
                if (date.DayOfWeek == weekday)
                {
                    if (n == 1)
                        return date;
                    else
                        --n;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the first occurance of the weekday in the date range given - going back from end date
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="weekday"></param>
        /// <param name="n">Nth occurance to search</param>
        /// <returns></returns>
        private static DateTime? GetLastWeekday(DateTime startDate, DateTime endDate,
            DayOfWeek weekday, int n = 1)
        {
            // Walks backward from the month's last day, so the first match is the last such
            // weekday in the month.
            for (DateTime date = endDate; date >= startDate; date = date.AddDays(-1))
            {
                if (date.DayOfWeek == weekday)
                {
                    if (n == 1)
                        return date;
                    else
                        --n;
                }
            }

            return null;
        }

        /// <summary>
        /// Set month with same date
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public static DateTime SetMonth(this DateTime dt, int month)
        {
            // Throws if the day does not exist in the target month, for example 31 March set to
            // month 4.
            return new DateTime(dt.Year, month, dt.Day);
        }

        /// <summary>
        /// Get the latest date for the given day of month up to the current date.
        /// If the day is the current day, the same day of the previous month follows it.
        /// </summary>
        /// <param name="currentDate">Current date</param>
        /// <param name="dayOfMonth">Day of the month you want to get dates for</param>
        /// <returns></returns>
        public static IEnumerable<DateTime> GetPreviousDayOfMonth(this DateTime currentDate, int dayOfMonth)
        {
            // A value of 32 gets past this check but can never match a day, so it ends in a caught
            // exception and yields nothing.
            if (dayOfMonth < 1 || dayOfMonth > 32) yield break;

            // On a matching day two dates are yielded: today, then the same day one month back.
            if (dayOfMonth == currentDate.Day)
            {
                // The time is dropped here. The other branches also return midnight because they
                // build dates from year, month and day.
                yield return currentDate.Date;
                // The same day from the previous month
                yield return currentDate.Date.AddMonths(-1);
                yield break;
            }

            DateTime result;

            // Start with date lesser
            if (dayOfMonth < currentDate.Day)
            {
                try
                {
                    // Cannot fail, because dayOfMonth is smaller than a day that exists in this
                    // month.
                    result = new DateTime(currentDate.Year, currentDate.Month, dayOfMonth);
                }
                catch
                {
                    yield break;
                }
            }
            else
            {
                try
                {
                    // A Day from the previous month
                    // January is used because it has 31 days, so any valid day can be built.
                    DateTime dt = new DateTime(currentDate.Year, 1, dayOfMonth);
                    // AddMonths clamps to the previous month's length, so day 30 in March becomes
                    // 28 or 29 February.
                    result = dt.AddMonths(currentDate.Month - 2);
                }
                catch { yield break; }

            }

            yield return result;
        }

        /// <summary>
        /// Get the last given day of week before the current date
        /// </summary>
        /// <param name="currentDate">Current date</param>
        /// <param name="dayOfWeek">Day of the week you want to get dates for</param>
        /// <returns></returns>
        public static IEnumerable<DateTime> GetPreviousDayOfWeek(this DateTime currentDate, DayOfWeek dayOfWeek)
        {
            // Starts yesterday, so today is never returned even if it matches. The result is
            // always one to seven days back, with the time kept.
            var date = currentDate.AddDays(-1);
            while (date.DayOfWeek != dayOfWeek)
                date = date.AddDays(-1);

            yield return date;
        }
    }
}
