using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
	/// <summary>
	/// Contains Helpers for <see cref="NonWorkingDay" />-class;
	/// </summary>
	internal static class NonWorkingDayHelper
	{
		//static Logger instance.
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Clear the non working days.
		/// </summary>
		/// <param name="nonWorkingDays">Non-working days.</param>
		/// <returns>Returns enumerable <see cref="NonWorkingDay"/>-classes.</returns>
		public static IEnumerable<NonWorkingDay> GetNonWorkingDays(this IEnumerable<NonWorkingDay> nonWorkingDays)
		{
			// A null input gives null back, not an empty sequence, so callers must check the
			// result before enumerating it.
			if (nonWorkingDays == null)
				return null;

			HashSet<DayOfWeek> addedDaysOfWeek = new HashSet<DayOfWeek>();
			// The input is materialised once so both the scan and the filter read the same items
			// and a lazy source is only enumerated once.
			List<NonWorkingDay> nonWorkingDaysList = nonWorkingDays.ToList();
			foreach (NonWorkingDay nonWorkingDay in nonWorkingDaysList)
			{
				if (nonWorkingDay.Occurrence == NonWorkingDayType.Weekly)
				{
					if (nonWorkingDay.WeeklyDate.Weekday != null)
						addedDaysOfWeek.Add(nonWorkingDay.WeeklyDate.Weekday.Value);
				}
			}

			// Fewer than seven distinct weekdays leaves every rule in place, including weekly
			// rules that name the same day twice.
			if (addedDaysOfWeek.Count < 7)
				return nonWorkingDaysList;

			//Removing all of the weekly rules.
			Log.Warn("All days in week are added so they are removed from rule.");
			// With all seven weekdays marked every day would be non-working, so only the
			// weekday-of-month and yearly rules are kept.
			return nonWorkingDaysList.Where((t) => t.Occurrence != NonWorkingDayType.Weekly);
		}
	}
}
