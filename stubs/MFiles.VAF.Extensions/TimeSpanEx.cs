// Stand-in for MFiles.VAF.Extensions.TimeSpanEx: a plain interval as a recurrence configuration (Fenleno.ExtensionKit.Common
// ScheduledRulesConfigurationManager wraps TimeSpan members in it): the next run is one interval after the last.
using System;

namespace MFiles.VAF.Extensions
{
    public partial class TimeSpanEx : IRecurrenceConfiguration
    {
        public TimeSpanEx() { }
        public TimeSpanEx(TimeSpan interval) { Interval = interval; }

        public TimeSpan Interval { get; set; }
        public bool? RunOnVaultStartup { get; set; }

        /// <summary>One interval after <paramref name="after"/> (now when null); none for a zero or negative interval.</summary>
        public DateTimeOffset? GetNextExecution(DateTimeOffset? after = null)
            => Interval > TimeSpan.Zero ? (after ?? DateTimeOffset.UtcNow).Add(Interval) : (DateTimeOffset?)null;

        public string ToDashboardDisplayString()
            => Interval > TimeSpan.Zero ? "Every " + Interval.ToString(Interval.TotalDays >= 1 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss") : "Never";

        public static implicit operator TimeSpan(TimeSpanEx value) => value?.Interval ?? TimeSpan.Zero;
        public static implicit operator TimeSpanEx(TimeSpan value) => new TimeSpanEx(value);
        public override string ToString() => Interval.ToString();
    }
}
