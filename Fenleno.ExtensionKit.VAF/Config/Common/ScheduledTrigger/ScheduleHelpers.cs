/*
 * Combines the last and next execution times of several schedules and decides whether a rule is
 * due. IsScheduledToExecute takes the latest past execution across all schedules, then the
 * earliest upcoming execution not earlier than it. It reports true when that upcoming time lies
 * less than the recurrence interval ahead of the current UTC time, and logs both times under the
 * rule name.
 */
using Serilog;
using Serilog.Context;
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger
{
    public static class ScheduleHelpers
    {
        /// <summary>
        /// One dashboard line per schedule.
        /// </summary>
        public static IEnumerable<string> ToDashboardDisplayString(this IEnumerable<Schedule> schedules)
        {
            // A null sequence yields nothing, and null elements are skipped.
            foreach (var s in schedules ?? new List<Schedule>())
                if (s != null)
                    yield return s.ToDashboardDisplayString();
        }


        /// <summary>
        /// Returns the most recent non-null last execution among the schedules, or null if there is
        /// none. For example, 08:00 and 06:00 give 08:00.
        /// </summary>
        public static DateTime? LastExecution(this List<Schedule> schedule, DateTime now)
        {
            DateTime? last = null;

            foreach (var s in schedule ?? new List<Schedule>())
            {
                var curr = s.LastExecution(now);
                if (curr != null)
                {
                    if (last != null)
                    {
                        // A tie keeps the same instant, so equal times cannot change the result.
                        if (curr < last)
                            continue;
                    }

                    last = curr;

                }
            }

            return last;
        }

        public static DateTime? NextExecution(this List<Schedule> schedule, DateTime now)
        {
            // Passing the overall last execution drops any schedule's next time that falls before
            // another schedule's most recent run.
            var last = schedule.LastExecution(now);
            return schedule.NextExecution(now, last);
        }

        /// <summary>
        /// Only candidates not earlier than last are considered while last is non-null. Among those,
        /// the earliest is kept. For example, with last at 10:00 and candidates 09:00, 11:00 and
        /// 09:30, the result is 11:00.
        /// </summary>
        public static DateTime? NextExecution(this List<Schedule> schedule, DateTime now, DateTime? last)
        {
            DateTime? next = null;

            foreach (var s in schedule ?? new List<Schedule>())
            {
                var curr = s.NextExecution(now);
                if (curr != null)
                {
                    if (last != null)
                    {
                        if (curr < last)
                            continue;
                    }

                    if (next != null)
                    {
                        if (curr > next)
                            continue;
                    }

                    next = curr;
                }
            }

            return next;
        }

        public static bool IsScheduledToExecute(this List<Schedule> settings, string ruleName, TimeSpan recurrenceInterval, out DateTime? last, out DateTime? next)
        {
            // The Rule property is attached only to log events written inside this using block,
            // including the verbose line below.
            using (LogContext.PushProperty("Rule", ruleName))
            {
                var now = DateTime.UtcNow;

                // A null settings list leaves both last and next null, so the rule is reported as
                // not scheduled.
                last = settings?.LastExecution(now);

                next = settings?.NextExecution(now, last);

                bool isScheduled = IsScheduledToExecute(now, next, last, recurrenceInterval);

                Log.Verbose("Rule was last executed at {LastExecTime}, next execution is at {NextExecTime}. Rule is now scheduled to execute: {IsExec}.", last, next, isScheduled);

                return isScheduled;
            }
        }

        private static bool IsScheduledToExecute(DateTime now, DateTime? next, DateTime? last, TimeSpan interval)
        {
            if (next != null)
            {
                // When the chosen next time equals the last execution, the rule is treated as
                // already run and not due.
                if (next != last)
                {
                    // A past next time gives a negative span, which is always below the interval.
                    // For example, with next at 10:05, now at 10:00 and a 10-minute interval, 300
                    // seconds is less than 600 and the result is true.
                    var span = next.Value - now;
                    return span.TotalSeconds < interval.TotalSeconds;
                }
            }

            return false;
        }
    }
}
