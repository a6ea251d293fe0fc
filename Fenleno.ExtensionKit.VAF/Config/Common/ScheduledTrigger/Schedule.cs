/*
 * Holds a recurring-run setting that is edited in the VAF configuration editor, and turns it into
 * concrete run times. Frequency decides which other fields count: Date for Once, Weekday for
 * Weekly, DayOfMonth for Monthly and Minutes for Hourly, plus TimeOfDay for every frequency except
 * Hourly. The editor attributes show or hide fields to match. NextExecution and LastExecution
 * build the current period's slot through the private Get…Schedule helpers and then step one
 * period forward or back. The UTC wrappers mark their inputs and results as UTC, and
 * ToDashboardDisplayString renders the same settings as text.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.Common.Helpers;


namespace Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger
{
    [DataContract, JsonConfEditor(NameMember = "Frequency")]
    public class Schedule
    {
        /// <summary>
        /// Defaults to Hourly both in the editor and when the object is constructed in code, so an
        /// unset schedule runs every hour at Minutes.
        /// </summary>
        [DataMember(Order = 1, Name = "Frequency")]
        [JsonConfEditor(DefaultValue = TimeInterval.Hourly, ClearOnCopy = false)]
        public TimeInterval Frequency { get; set; } = TimeInterval.Hourly;

        private DateTime? _date;
        /// <summary>
        /// Only the calendar day is used: GetOnceSchedule drops any time part and takes the time
        /// from TimeOfDay.
        /// </summary>
        [DataMember(Order = 11, Name = "Date")]
        [JsonConfEditor(Hidden = true, TypeEditor = "date", ShowWhen = ".parent._children{.key == 'Frequency' && .value == 'Once' }")]
        public DateTime? Date
        {
            get => _date;
            set => _date = value;
        }

        /// <summary>
        /// Used as a count of days added to the start of the week, since DayOfWeek numbers Sunday
        /// as 0 and Wednesday as 3.
        /// </summary>
        [DataMember(Order = 12, Name = "Weekday")]
        [JsonConfEditor(Hidden = true, DefaultValue = "Monday", ShowWhen = ".parent._children{.key == 'Frequency' && .value == 'Weekly' }")]
        public DayOfWeek Weekday { get; set; } = DayOfWeek.Monday;

        /// <summary>
        /// The editor limits this to 1 to 31. AddMonths clamps to the target month's length when
        /// stepping between months.
        /// </summary>
        [DataMember(Order = 13, Name = "DayOfMonth")]
        [JsonConfIntegerEditor(Label = "Day of month", Hidden = true, Min = 1, Max = 31, DefaultValue = 1, ClearOnCopy = false, ShowWhen = ".parent._children{.key == 'Frequency' && .value == 'Monthly' }")]
        public int DayOfMonth { get; set; } = 1;

        /// <summary>
        /// Kept as a string chosen from a fixed list. Both execution methods parse it and return
        /// null when it is not an integer.
        /// </summary>
        [DataMember(Order = 14, Name = "Minutes")]
        [JsonConfEditor(Hidden = false, TypeEditor = "options", DefaultValue = "00", Options = "{selectOptions:[\"00\",\"15\",\"30\",\"45\"]}", HideWhen = ".parent._children{.key == 'Frequency' && .value != 'Hourly' }")]
        public string Minutes { get; set; } = "00";

        /// <summary>
        /// Supplies the time part for Once, Daily, Weekly and Monthly, and is labelled and
        /// displayed as UTC.
        /// </summary>
        [DataMember(Order = 15, Name = "TimeOfDay")]
        [JsonConfEditor(Label = "Time of day (UTC)", Hidden = true, TypeEditor = "time", DefaultValue = "00:00:00", ClearOnCopy = false, ShowWhen = ".parent._children{.key == 'Frequency' && .value != 'Hourly' }")]
        public TimeSpan TimeOfDay { get; set; } = new TimeSpan();

        /// <summary>
        /// Returns the first slot at or after now. It returns null for a Once schedule that is past
        /// or has no date, for a Minutes value that is not an integer, and for an unknown
        /// frequency. Each recurring case builds this period's slot and moves one period ahead if
        /// now is already past it. The hourly slot has its seconds dropped, so it can lie a few
        /// seconds before now; GetNextExecutionUtc handles that case.
        /// </summary>
        public DateTime? NextExecution(DateTime now)
        {
            switch (Frequency)
            {
                case TimeInterval.Once:
                    {
                        var next = GetOnceSchedule();
                        if (next.HasValue == false || next.Value < now)
                            return null;

                        return next;
                    }

                case TimeInterval.Hourly:
                    if (int.TryParse(Minutes, out int mins) == false)
                        return null;

                    DateTime nextHour = GetThisHourSchedule(now, mins);
                    // With Minutes "15", now 10:20 gives slot 10:15; 20 is greater than 15, so the
                    // result is 11:15. Now 10:15:40 returns 10:15:00 because the minute equals 15.
                    return now.Minute <= mins ? nextHour : nextHour.AddHours(1);

                case TimeInterval.Daily:
                    DateTime nextDay = GetTodaySchedule(now);
                    // A now equal to the slot counts as still due, so the slot itself is returned.
                    return now <= nextDay ? nextDay : nextDay.AddDays(1);

                case TimeInterval.Weekly:
                    DateTime nextWeek = GetThisWeekSchedule(now);
                    return now <= nextWeek ? nextWeek : nextWeek.AddDays(7);

                case TimeInterval.Monthly:
                    DateTime nextMonth = now.SetDayOfMonth(DayOfMonth).SetTime(TimeOfDay);
                    // AddMonths clamps to the month's last day, so a slot on the 31st of January
                    // that is moved forward lands on the last day of February.
                    return now <= nextMonth ? nextMonth : nextMonth.AddMonths(1);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the latest slot relative to now, mirroring NextExecution with the comparisons
        /// reversed and a period subtracted. For Daily, Weekly and Monthly, only a slot strictly
        /// earlier than now counts as this period's, so at exactly the slot time the previous
        /// period's slot is returned. Hourly keeps the current slot when the minute equals Minutes.
        /// </summary>
        public DateTime? LastExecution(DateTime now)
        {
            switch (Frequency)
            {
                case TimeInterval.Once:
                    {
                        var last = GetOnceSchedule();
                        if (last.HasValue == false || last.Value > now)
                            return null;

                        return last;
                    }

                case TimeInterval.Hourly:
                    if (int.TryParse(Minutes, out int mins) == false)
                        return null;

                    DateTime lastHour = GetThisHourSchedule(now, mins);
                    // With Minutes "30", now 10:45 gives 10:30, and now 10:10 gives 09:30.
                    return now.Minute >= mins ? lastHour : lastHour.AddHours(-1);

                case TimeInterval.Daily:
                    DateTime lastDay = GetTodaySchedule(now);
                    return now > lastDay ? lastDay : lastDay.AddDays(-1);

                case TimeInterval.Weekly:
                    DateTime lastWeek = GetThisWeekSchedule(now);
                    return now > lastWeek ? lastWeek : lastWeek.AddDays(-7);

                case TimeInterval.Monthly:
                    DateTime lastMonth = now.SetDayOfMonth(DayOfMonth).SetTime(TimeOfDay);
                    return now > lastMonth ? lastMonth : lastMonth.AddMonths(-1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Next run strictly after the given UTC time (default: now); the times of the schedule are UTC.
        /// </summary>
        public DateTimeOffset? GetNextExecutionUtc(DateTime? afterUtc = null)
        {
            var after = DateTime.SpecifyKind(afterUtc ?? DateTime.UtcNow, DateTimeKind.Utc);
            // With Minutes "15" and after at 10:15:40, the first call gives 10:15:00, which is not
            // later. The retry at 10:16:40 then yields 11:15.
            var next = NextExecution(after);
            // NextExecution may give the reference instant itself; the run after it is wanted.
            if (next.HasValue && next.Value <= after)
                next = NextExecution(after.AddMinutes(1));
            // The schedule's arithmetic returns Unspecified kinds. Marking the result as UTC makes
            // the DateTimeOffset carry a zero offset instead of the machine's local offset.
            return next.HasValue ? new DateTimeOffset(DateTime.SpecifyKind(next.Value, DateTimeKind.Utc)) : (DateTimeOffset?)null;
        }

        /// <summary>
        /// Last run at or before the given UTC time (default: now), in UTC.
        /// </summary>
        public DateTime? GetLastExecutionUtc(DateTime? beforeUtc = null)
        {
            // SpecifyKind only relabels the kind and does not shift the clock value, both on the
            // way in and on the way out.
            var last = LastExecution(DateTime.SpecifyKind(beforeUtc ?? DateTime.UtcNow, DateTimeKind.Utc));
            return last.HasValue ? DateTime.SpecifyKind(last.Value, DateTimeKind.Utc) : (DateTime?)null;
        }

        /// <summary>
        /// One line for the dashboard, e.g. "Daily at 08:00 UTC".
        /// </summary>
        public string ToDashboardDisplayString()
        {
            // A null Date formats as an empty string in the interpolation. The escaped colon is
            // required by TimeSpan custom formats, and hh shows only the hours component, dropping
            // whole days.
            switch (Frequency)
            {
                case TimeInterval.Once: return $"Once on {Date:yyyy-MM-dd} at {TimeOfDay:hh\\:mm} UTC";
                case TimeInterval.Hourly: return $"Hourly at minute {Minutes}";
                case TimeInterval.Daily: return $"Daily at {TimeOfDay:hh\\:mm} UTC";
                case TimeInterval.Weekly: return $"Weekly on {Weekday} at {TimeOfDay:hh\\:mm} UTC";
                case TimeInterval.Monthly: return $"Monthly on day {DayOfMonth} at {TimeOfDay:hh\\:mm} UTC";
                // Values outside the five handled frequencies fall back to the enum's name or
                // number.
                default: return Frequency.ToString();
            }
        }

        private DateTime? GetOnceSchedule()

        {
            // Without a date, a Once schedule has no slot, and both execution methods report that
            // as null.
            if (Date.HasValue == false)
                return null;

            // Rebuilding from year, month and day drops the stored time and its Kind.
            DateTime dt = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day);
            dt = dt.SetTime(TimeOfDay);

            return dt;
        }

        private DateTime GetThisWeekSchedule(DateTime now)
        {
            var startOfWeek = now.StartOfWeek(DayOfWeek.Sunday);
            // The slot is the start-of-week date plus the Weekday's number of days, for example 3
            // days for Wednesday.
            var result = startOfWeek.AddDays((int)Weekday);
            return result.SetTime(TimeOfDay);
        }

        private DateTime GetTodaySchedule(DateTime now)
        {
            return now.SetTime(TimeOfDay);
        }

        private static DateTime GetThisHourSchedule(DateTime now, int minutes)
        {
            // Minutes must be 0 to 59 or the DateTime constructor throws; the editor's options
            // keep it to 00, 15, 30 or 45. Seconds are zeroed and the Kind is Unspecified.
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, minutes, 0);
        }
    }
}
