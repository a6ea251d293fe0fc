/*
 * Works out the most recent time a configured recurring operation ran (or should have run) before
 * a given moment, returning null when that cannot be determined. GetLastExecutionUTC dispatches on
 * the configuration's runtime type to overloads for frequencies, schedules and schedule
 * collections. A schedule asks each of its triggers, which hand off to daily, weekly or
 * day-of-month calculators. The calculators work in local time, and the schedule step converts
 * their results to UTC before keeping the latest. No state is shared apart from the logger, which
 * only records trace messages explaining why a null came back.
 */
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;
using MFSE = MFiles.VAF.Extensions.ScheduledExecution;

namespace Fenleno.ExtensionKit.Common.ScheduledRules
{
    public static class RecurrenceExtensions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The switch takes the first matching case, so the configuration-namespace Schedule is
        /// tested before the library Schedule. Schedule-based cases convert the reference moment to
        /// UTC first, while the Frequency case passes it as given. Any other type, including null,
        /// returns null.
        /// </summary>
        public static DateTime? GetLastExecutionUTC(this MFiles.VAF.Extensions.IRecurrenceConfiguration recurringOperation, DateTime before)
        {
            switch (recurringOperation)
            {
                case MFiles.VAF.Extensions.Frequency freq:
                    logger.Trace("Calculating rule last execution from configured {RecurringOperationType}.", typeof(MFiles.VAF.Extensions.Frequency));
                    return freq.GetLastExecutionUtc(before);
                case Config.Common.ScheduledTrigger.Schedule schUtc:
                    logger.Trace("Calculating rule last execution from configured {RecurringOperationType}.", typeof(Config.Common.ScheduledTrigger.Schedule));
                    return schUtc.GetLastExecutionUtc(before.ToUniversalTime());
                case MFiles.VAF.Extensions.ScheduledExecution.Schedule sch:
                    logger.Trace("Calculating rule last execution from configured {RecurringOperationType}.", typeof(MFiles.VAF.Extensions.ScheduledExecution.Schedule));
                    return sch.GetLastExecutionUtc(before.ToUniversalTime());
                case Config.Common.ScheduledTrigger.Schedules schs:
                    logger.Trace("Calculating rule last execution from configured {RecurringOperationType}.", typeof(Config.Common.ScheduledTrigger.Schedules));
                    return schs.GetLastExecutionUtc(before.ToUniversalTime());
                default:
                    logger.Trace("Unsupported recurring operation type: {RecurringOperationType}", nameof(recurringOperation));
                    break;
            }
            return default;
        }

        /// <summary>
        /// A null frequency gives a null recurrence type, which matches none of the named cases and
        /// reaches the throwing default branch rather than returning null.
        /// </summary>
        public static DateTime? GetLastExecutionUtc(this MFiles.VAF.Extensions.Frequency frequency, DateTime? before = null)
        {
            var recurrence = frequency?.RecurrenceType;

            switch (recurrence)
            {
                case MFiles.VAF.Extensions.RecurrenceType.Interval:
                    if (frequency.Interval == null)
                    {
                        logger.Trace("Frequency interval not set.");
                        return default;
                    }

                    // With no reference moment the current UTC time is used. For example, a
                    // 30-minute interval and a reference of 12:00 yield 11:30.
                    var beforeUtc = before ?? DateTime.UtcNow;

                    return beforeUtc.Subtract(frequency.Interval);

                case MFiles.VAF.Extensions.RecurrenceType.Schedule:
                    // A missing schedule is only logged here; the null-conditional call below
                    // still returns null for it.
                    if (frequency.Schedule == null)
                    {
                        logger.Trace("Frequency schedule not set.");
                    }

                    return frequency.Schedule?.GetLastExecutionUtc(before);

                // An unknown recurrence type is treated as "no last execution" rather than an
                // error.
                case MFiles.VAF.Extensions.RecurrenceType.Unknown:
                    logger.Trace("Recurrence type unknown.");
                    break;

                default:
                    throw new InvalidOperationException();
            }
            return default;
        }

        /// <summary>
        /// Returns null for a null or disabled schedule or a null trigger list. Otherwise the
        /// reference moment is passed to every trigger as its "before" value.
        /// </summary>
        public static DateTime? GetLastExecutionUtc(this MFiles.VAF.Extensions.ScheduledExecution.Schedule schedule, DateTime? after = null)
        {
            if (schedule is null)
            {
                logger.Trace("Schedule is null.");
                return default;
            }

            if (!schedule.Enabled)
            {
                logger.Trace("Schedule is disabled.");
                return default;
            }

            if (schedule.Triggers == null)
            {
                logger.Trace("No schedule triggers are defined.");
                return default;
            }

            // Null triggers and triggers without a result are dropped. Results are converted to
            // UTC and the latest is kept, so an empty sequence yields null.
            var lastExecution = schedule.Triggers.Select((t) => t?.GetLastExecution(after)?.ToUniversalTime())
                                .Where(d => d.HasValue)
                                .OrderByDescending(d => d)
                                .FirstOrDefault();

            if (!lastExecution.HasValue)
            {
                logger.Trace("Could not get last execution for any of the schedule triggers.");
            }
            return lastExecution;
        }


        /// <summary>
        /// A trigger whose type is set but whose matching configuration object is null returns null
        /// without logging.
        /// </summary>
        public static DateTime? GetLastExecution(this MFiles.VAF.Extensions.ScheduledExecution.Trigger trigger, DateTime? before = null)
        {
            var type = trigger?.Type;

            if (!type.HasValue)
            {
                logger.Trace("Trigger type is not set.");
                return default;
            }

            switch (trigger.Type)
            {
                case MFiles.VAF.Extensions.ScheduledExecution.ScheduleTriggerType.Daily:
                    var daily = trigger.DailyTriggerConfiguration;
                    if (daily == null)
                    {
                        return default;
                    }
                    return daily.GetLastExecution(before);

                case MFiles.VAF.Extensions.ScheduledExecution.ScheduleTriggerType.Weekly:
                    var weekly = trigger.WeeklyTriggerConfiguration;
                    if (weekly == null)
                    {
                        return default;
                    }
                    return weekly.GetLastExecution(before);

                case MFiles.VAF.Extensions.ScheduledExecution.ScheduleTriggerType.DayOfMonth:
                    var dayOfMonth = trigger.DayOfMonthTriggerConfiguration;
                    if (dayOfMonth == null)
                    {
                        return default;
                    }
                    return dayOfMonth.GetLastExecution(before);

                default:
                    logger.Trace("Trigger type is not set.");
                    break;
            }
            return default;
        }

        /// <summary>
        /// Returns null when there are no trigger times. Otherwise every configured time of day
        /// produces exactly one candidate, so the final FirstOrDefault always has a value.
        /// </summary>
        public static DateTime? GetLastExecution(this MFiles.VAF.Extensions.ScheduledExecution.DailyTrigger trigger, DateTime? before = null)
        {
            var triggerTimes = trigger?.TriggerTimes;

            if (triggerTimes is null)
            {
                logger.Trace("Trigger times not set.");
                return default;
            }

            if (triggerTimes.Count == 0)
            {
                logger.Trace("Trigger times not set.");
                return default;
            }

            DateTime now = before ?? DateTime.UtcNow;
            // All comparisons use local time. ToLocalTime treats an Unspecified-kind value as UTC
            // and leaves a Local-kind value unchanged.
            var nowLocal = now.ToLocalTime();

            IEnumerable<DateTime> times = triggerTimes.Select(t =>
            {
                DateTime lastTriggerLocal = nowLocal;

                var timeSpanOfDay = lastTriggerLocal.TimeOfDay;

                // The comparison is inclusive, so a time equal to the current time of day counts
                // as having run today. For example, at 09:30 with times 08:00 and 17:00, the
                // candidates are today 08:00 and yesterday 17:00, and today 08:00 is returned.
                if (timeSpanOfDay >= t)
                {
                    lastTriggerLocal = lastTriggerLocal.Date;
                }
                else
                {
                    lastTriggerLocal = lastTriggerLocal.AddDays(-1);
                    lastTriggerLocal = lastTriggerLocal.Date;
                }

                return lastTriggerLocal.Add(t);
            });

            return times.OrderByDescending(d => d).FirstOrDefault();
        }



        /// <summary>
        /// Days and times must both be non-empty. Each date returned by the helper for a trigger
        /// weekday is combined with each trigger time.
        /// </summary>
        public static DateTime? GetLastExecution(this MFiles.VAF.Extensions.ScheduledExecution.WeeklyTrigger trigger, DateTime? before = null)
        {
            if (trigger?.TriggerDays is null || trigger.TriggerDays.Count == 0 || trigger.TriggerTimes is null || trigger.TriggerTimes.Count == 0)
            {
                logger.Trace("Trigger days or times not set.");
                return default;
            }

            DateTime now = before ?? DateTime.UtcNow;
            var nowLocal = now.ToLocalTime();

            IEnumerable<DateTime> times = trigger.TriggerDays.SelectMany(d => Helpers.DateTimeHelpers.GetPreviousDayOfWeek(nowLocal, d))
                .SelectMany(d => trigger.TriggerTimes.Select(t => d.Add(t)))
                .Where(d => d < nowLocal);

            return times.OrderByDescending(d => d).FirstOrDefault();
        }

        /// <summary>
        /// This follows the same approach as the weekly calculator, with dates coming from the
        /// day-of-month helper for each configured day. Those dates are paired with every trigger
        /// time.
        /// </summary>
        public static DateTime? GetLastExecution(this MFiles.VAF.Extensions.ScheduledExecution.DayOfMonthTrigger trigger, DateTime? before = null)
        {
            if (trigger?.TriggerTimes is null || trigger.TriggerTimes.Count == 0 || trigger.TriggerDays is null || trigger.TriggerDays.Count == 0)
            {
                logger.Trace("Trigger days or times not set.");
                return default;
            }

            DateTime now = before ?? DateTime.UtcNow;
            var nowLocal = now.ToLocalTime();

            IEnumerable<DateTime> times = trigger.TriggerDays.SelectMany(d => DateTimeHelpers.GetPreviousDayOfMonth(nowLocal, d))
                .SelectMany(d => trigger.TriggerTimes.Select(t => d.Add(t)))
                .Where(d => d < nowLocal);

            return times.OrderByDescending(d => d).FirstOrDefault();
        }
    }
}
