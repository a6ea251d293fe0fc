/*
 * Extension methods that merge the past and upcoming execution times of several Schedule entries
 * into one decision on whether a rule should run now. IsScheduledToExecute reads the UTC clock
 * once, takes the latest past execution across all entries, then the earliest upcoming execution
 * strictly after it, and answers true when that upcoming time falls within the recurrence interval
 * from now. A null list is treated as empty.
 */
using Serilog;
using System;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.VAF.Common.Config.ScheduledTrigger
{
	public static class ScheduleHelpers
	{
		public static DateTime? LastExecution(this List<Schedule> schedule, DateTime now)
		{
			// Entries that return null are skipped; the result stays null when no entry reports a
			// past execution.
			DateTime? latest = null;
			DateTime? last;

			foreach (var s in schedule ?? new List<Schedule>())
			{
				last = s.LastExecution(now);
				if (last == null)
					continue;

				if (latest == null || (last > latest))
				{
					latest = last;
					continue;
				}
			}
			
			return latest;
		}

		public static DateTime? NextExecution(this List<Schedule> schedule, DateTime now)
		{
			DateTime? last = LastExecution(schedule, now);
			return NextExecution(schedule, now, last);
		}

		public static DateTime? NextExecution(this List<Schedule> schedule, DateTime now, DateTime? last)
		{
			DateTime? closest = null;
			DateTime? next;

			foreach (var s in schedule ?? new List<Schedule>())
			{
				next = s.NextExecution(now);
				if (next == null)
					continue;

				// Only candidates strictly later than the combined last execution are kept, so a
				// time that has already run is never chosen again.
				if(last != null && !(next > last))
					continue;

				if (closest != null && !(next < closest))
					continue;

				closest = next;
			}

			return closest;
		}

		public static bool IsScheduledToExecute(
			this List<Schedule> settings
			, string ruleName
			, TimeSpan recurrenceInterval
			, out DateTime? last
			, out DateTime? next
		)
		{
			bool shouldExecute = false;
			DateTime now = DateTime.UtcNow;

			last = settings?.LastExecution(now);
			next = settings?.NextExecution(now, last);

			shouldExecute = IsScheduledToExecute(now, next, last, recurrenceInterval);

			Log.Verbose("Rule {Rule} was last executed at {LastExecTime}, next execution is at {NextExecTime}. Rule is now scheduled to execute: {IsExec}."
				, ruleName
				, last
				, next
				, shouldExecute);
			return shouldExecute;
		}

		private static bool IsScheduledToExecute(
			DateTime now
			, DateTime? next
			, DateTime? last
			, TimeSpan interval
		)
		{
			if (!next.HasValue)
			{
				// No more execution scheduled
				return false;
			}

			// A next time equal to the last time counts as already executed.
			if (next == last)
				return false;
			
			var diff = next.Value - now;
			// Example: interval 300 s, next 180 s ahead gives diff 180 < 300, so true; a next time
			// already in the past gives a negative diff and is also true.
			return diff.TotalSeconds < interval.TotalSeconds;
		}
	}
}
