// Stand-in for MFiles.VAF.Extensions (not served here): recurrence configuration - IRecurrenceConfiguration,
// Frequency (an interval or a schedule) and ScheduledExecution's Schedule/Trigger types, which compute the
// next run time from the configured times (local time of day, days of week, days of month).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace MFiles.VAF.Extensions
{
    /// <summary>Something that says when a recurring operation runs next.</summary>
    public interface IRecurrenceConfiguration
    {
        /// <summary>Whether the operation also runs when the vault starts (null: the default, no).</summary>
        bool? RunOnVaultStartup { get; }

        /// <summary>The next run strictly after <paramref name="after"/> (now when null); null when there is none.</summary>
        DateTimeOffset? GetNextExecution(DateTimeOffset? after = null);

        /// <summary>A short text for the dashboard, e.g. "Every 5 minutes".</summary>
        string ToDashboardDisplayString();
    }

    public enum RecurrenceType
    {
        Unknown = 0,
        Interval = 1,
        Schedule = 2
    }

    /// <summary>Either a fixed interval or a schedule.</summary>
    [DataContract]
    public partial class Frequency : IRecurrenceConfiguration
    {
        [DataMember]
        [JsonConfEditor(DefaultValue = "Interval")]
        public RecurrenceType RecurrenceType { get; set; } = RecurrenceType.Interval;

        [DataMember]
        public TimeSpan Interval { get; set; } = TimeSpan.FromMinutes(10);

        [DataMember]
        public ScheduledExecution.Schedule Schedule { get; set; } = new ScheduledExecution.Schedule();

        [DataMember]
        public bool? RunOnVaultStartup { get; set; }

        public DateTimeOffset? GetNextExecution(DateTimeOffset? after = null)
        {
            switch (RecurrenceType)
            {
                case RecurrenceType.Interval:
                    if (Interval <= TimeSpan.Zero) return null;
                    return (after ?? DateTimeOffset.Now).Add(Interval);
                case RecurrenceType.Schedule:
                    return Schedule?.GetNextExecution(after);
                default:
                    return null;
            }
        }

        public string ToDashboardDisplayString()
        {
            switch (RecurrenceType)
            {
                case RecurrenceType.Interval:
                    return Interval <= TimeSpan.Zero ? "<p>Not scheduled.</p>" : $"<p>Runs every {IntervalText(Interval)}.</p>";
                case RecurrenceType.Schedule:
                    return Schedule?.ToDashboardDisplayString() ?? "<p>No schedule.</p>";
                default:
                    return "<p>Not scheduled.</p>";
            }
        }

        internal static string IntervalText(TimeSpan t)
        {
            if (t.TotalDays >= 1 && t.TotalDays % 1 == 0) return Plural((int)t.TotalDays, "day");
            if (t.TotalHours >= 1 && t.TotalHours % 1 == 0) return Plural((int)t.TotalHours, "hour");
            if (t.TotalMinutes >= 1 && t.TotalMinutes % 1 == 0) return Plural((int)t.TotalMinutes, "minute");
            return Plural((int)Math.Max(1, t.TotalSeconds), "second");
        }

        private static string Plural(int n, string unit) => n == 1 ? unit : $"{n} {unit}s";

        public static implicit operator Frequency(TimeSpan interval) => new Frequency { RecurrenceType = RecurrenceType.Interval, Interval = interval };
    }
}

namespace MFiles.VAF.Extensions.ScheduledExecution
{
    public enum ScheduleTriggerType
    {
        Unknown = 0,
        Daily = 1,
        Weekly = 2,
        DayOfMonth = 3
    }

    /// <summary>What to do with a day of month the month does not have (e.g. the 31st in April).</summary>
    public enum UnrepresentableDateHandling
    {
        Skip = 0,
        LastDayOfMonth = 1
    }

    /// <summary>Base of the trigger configurations: the times of day (local) to run at.</summary>
    [DataContract]
    public abstract partial class TriggerBase
    {
        [DataMember]
        public List<TimeSpan> TriggerTimes { get; set; } = new List<TimeSpan>();

        /// <summary>The next run strictly after <paramref name="after"/> (local time); null when there is none.</summary>
        public abstract DateTimeOffset? GetNextExecution(DateTimeOffset? after = null);

        /// <summary>The first of the next 800 days that the trigger accepts, at the earliest trigger time after the moment.</summary>
        protected DateTimeOffset? NextOnDays(DateTimeOffset? after, Func<DateTime, bool> dayMatches)
        {
            if (TriggerTimes == null || TriggerTimes.Count == 0) return null;
            var from = (after ?? DateTimeOffset.Now).ToLocalTime();
            var times = TriggerTimes.Where(t => t >= TimeSpan.Zero && t < TimeSpan.FromDays(1)).Distinct().OrderBy(t => t).ToList();
            if (times.Count == 0) return null;
            for (var day = from.Date; day <= from.Date.AddDays(800); day = day.AddDays(1))
            {
                if (!dayMatches(day)) continue;
                foreach (var time in times)
                {
                    var local = DateTime.SpecifyKind(day.Add(time), DateTimeKind.Local);
                    var candidate = new DateTimeOffset(local);
                    if (candidate > from) return candidate;
                }
            }
            return null;
        }
    }

    [DataContract]
    public partial class DailyTrigger : TriggerBase
    {
        public override DateTimeOffset? GetNextExecution(DateTimeOffset? after = null) => NextOnDays(after, d => true);
        public override string ToString() => $"Daily at {string.Join(", ", (TriggerTimes ?? new List<TimeSpan>()).OrderBy(t => t).Select(t => t.ToString(@"hh\:mm")))}";
    }

    [DataContract]
    public partial class WeeklyTrigger : TriggerBase
    {
        [DataMember]
        public List<DayOfWeek> TriggerDays { get; set; } = new List<DayOfWeek>();

        public override DateTimeOffset? GetNextExecution(DateTimeOffset? after = null)
            => TriggerDays == null || TriggerDays.Count == 0 ? null : NextOnDays(after, d => TriggerDays.Contains(d.DayOfWeek));

        public override string ToString() => $"Weekly on {string.Join(", ", (TriggerDays ?? new List<DayOfWeek>()).Distinct())} at {string.Join(", ", (TriggerTimes ?? new List<TimeSpan>()).OrderBy(t => t).Select(t => t.ToString(@"hh\:mm")))}";
    }

    [DataContract]
    public partial class DayOfMonthTrigger : TriggerBase
    {
        [DataMember]
        public List<int> TriggerDays { get; set; } = new List<int>();

        [DataMember]
        public UnrepresentableDateHandling UnrepresentableDateHandling { get; set; } = UnrepresentableDateHandling.Skip;

        public override DateTimeOffset? GetNextExecution(DateTimeOffset? after = null)
        {
            if (TriggerDays == null || TriggerDays.Count == 0) return null;
            return NextOnDays(after, d =>
            {
                if (TriggerDays.Contains(d.Day)) return true;
                if (UnrepresentableDateHandling != UnrepresentableDateHandling.LastDayOfMonth) return false;
                var last = DateTime.DaysInMonth(d.Year, d.Month);
                return d.Day == last && TriggerDays.Any(x => x > last);
            });
        }

        public override string ToString() => $"Monthly on day {string.Join(", ", (TriggerDays ?? new List<int>()).Distinct().OrderBy(x => x))} at {string.Join(", ", (TriggerTimes ?? new List<TimeSpan>()).OrderBy(t => t).Select(t => t.ToString(@"hh\:mm")))}";
    }

    /// <summary>One trigger of a schedule; the configuration matching Type is used.</summary>
    [DataContract]
    public partial class Trigger
    {
        [DataMember]
        public ScheduleTriggerType Type { get; set; } = ScheduleTriggerType.Daily;

        [DataMember]
        public DailyTrigger DailyTriggerConfiguration { get; set; } = new DailyTrigger();

        [DataMember]
        public WeeklyTrigger WeeklyTriggerConfiguration { get; set; } = new WeeklyTrigger();

        [DataMember]
        public DayOfMonthTrigger DayOfMonthTriggerConfiguration { get; set; } = new DayOfMonthTrigger();

        public TriggerBase Configuration
        {
            get
            {
                switch (Type)
                {
                    case ScheduleTriggerType.Daily: return DailyTriggerConfiguration;
                    case ScheduleTriggerType.Weekly: return WeeklyTriggerConfiguration;
                    case ScheduleTriggerType.DayOfMonth: return DayOfMonthTriggerConfiguration;
                    default: return null;
                }
            }
        }

        public DateTimeOffset? GetNextExecution(DateTimeOffset? after = null) => Configuration?.GetNextExecution(after);
        public override string ToString() => Configuration?.ToString() ?? "Unknown trigger";
    }

    /// <summary>A set of triggers; the schedule runs at the earliest next time of any of them.</summary>
    [DataContract]
    public partial class Schedule : MFiles.VAF.Extensions.IRecurrenceConfiguration
    {
        [DataMember]
        public bool Enabled { get; set; } = true;

        [DataMember]
        public List<Trigger> Triggers { get; set; } = new List<Trigger>();

        [DataMember]
        public bool? RunOnVaultStartup { get; set; }

        public DateTimeOffset? GetNextExecution(DateTimeOffset? after = null)
        {
            if (!Enabled || Triggers == null) return null;
            return Triggers.Select(t => t?.GetNextExecution(after)).Where(d => d.HasValue).OrderBy(d => d.Value).FirstOrDefault();
        }

        public string ToDashboardDisplayString()
        {
            if (!Enabled) return "<p>Schedule is disabled.</p>";
            if (Triggers == null || Triggers.Count == 0) return "<p>No triggers are configured.</p>";
            return "<ul>" + string.Join("", Triggers.Where(t => t != null).Select(t => "<li>" + System.Net.WebUtility.HtmlEncode(t.ToString()) + "</li>")) + "</ul>";
        }
    }
}
