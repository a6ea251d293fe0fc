/*
 * Holds a serialized recurrence setting, made of a frequency plus the fields that frequency uses,
 * and works out the next and previous run times around a given instant. NextExecution and
 * LastExecution each ask a helper for the occurrence inside the current hour, day, week or month,
 * or for the fixed date. They then compare that candidate with now and step one period forward or
 * back when it falls on the wrong side. Fields that the chosen frequency does not use are kept and
 * serialized but ignored.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
	[DataContract]
	[JsonConfEditor(NameMember = nameof(Frequency))]
	public class Schedule
	{
		/// <summary>
		/// The editor's ShowWhen and HideWhen rules compare against this value's name, so the other
		/// fields appear or hide depending on it.
		/// </summary>
		private TimeInterval _frequency = TimeInterval.Hourly;

		/// <summary>
		/// The invocation frequency.
		/// </summary>
		[DataMember(Order = 1, Name = nameof(Frequency))]
		[JsonConfEditor(DefaultValue = TimeInterval.Hourly, ClearOnCopy = false)]
		public TimeInterval Frequency
		{
			get { return _frequency; }
			set { _frequency = value; }
		}

		private DayOfWeek _weekday = DayOfWeek.Monday;

		private int _dayOfMonth = 1;

		private DateTime? _date;

		/// <summary>
		/// Scheduling date.
		/// </summary>
		[DataMember(Order = 11, Name = nameof(Date))]
		[JsonConfEditor(Hidden = true, TypeEditor = "date",
			ShowWhen = ".parent._children{.key == 'Frequency' && .value == 'Once' }")]
		public DateTime? Date
		{
			get { return _date; }
			set { _date = value; }
		}

		/// <summary>
		/// Force a task to be invoked by weekday.
		/// </summary>
		[DataMember(Order = 12, Name = nameof(Weekday))]
		[JsonConfEditor(Hidden = true, DefaultValue = "Monday",
			ShowWhen = ".parent._children{.key == 'Frequency' && .value == 'Weekly' }")]
		public DayOfWeek Weekday
		{
			get { return _weekday; }
			set { _weekday = value; }
		}

		/// <summary>
		/// Force a task to be invoked by day of month.
		/// </summary>
		[DataMember(Order = 13, Name = nameof(DayOfMonth))]
		[JsonConfIntegerEditor(Hidden = true, Label = "Day of month", Min = 1, Max = 31, DefaultValue = 1,
			ClearOnCopy = false, ShowWhen = ".parent._children{.key == 'Frequency' && .value == 'Monthly' }")]
		public int DayOfMonth
		{
			get { return _dayOfMonth; }
			set { _dayOfMonth = value; }
		}
		/// <summary>
		/// Kept as text, so a value that does not parse as an integer makes both execution methods
		/// return null for Hourly.
		/// </summary>
		private string _minutes = "00";

		/// <summary>
		/// Force a task to be invoked by minutes of the hour;
		/// </summary>
		[DataMember(Order = 14, Name = nameof(Minutes))]
		[JsonConfEditor(Hidden = false, TypeEditor = "options", DefaultValue = "00",
			Options = "{selectOptions:[\"00\",\"15\",\"30\",\"45\"]}", HideWhen = ".parent._children{.key == 'Frequency' && .value != 'Hourly' }")]
		public string Minutes
		{
			get { return _minutes; }
			set { _minutes = value; }
		}

		private TimeSpan _timeOfDay = new TimeSpan(0, 0, 0);

		/// <summary>
		/// Forced scheduling time of the day.
		/// </summary>
		[DataMember(Order = 15, Name = nameof(TimeOfDay))]
		[JsonConfEditor(Label = "Time of day (UTC)", Hidden = true, TypeEditor = "time", DefaultValue = "00:00:00",
			ClearOnCopy = false, ShowWhen = ".parent._children{.key == 'Frequency' && .value != 'Hourly' }")]
		public TimeSpan TimeOfDay
		{
			get { return _timeOfDay; }
			set { _timeOfDay = value; }
		}

		/// <summary>
		/// Get next execution date/time.
		/// </summary>
		/// <param name="now"></param>
		/// <returns></returns>
		public DateTime? NextExecution(DateTime now)
		{
			switch (Frequency)
			{
				case TimeInterval.Once:
					var onceSchedule = GetOnceSchedule();
					// A date equal to now is still returned as next; only a strictly earlier one
					// gives null.
					if (!onceSchedule.HasValue || onceSchedule.Value < now)
						return null;
					return onceSchedule;

				case TimeInterval.Hourly:
					if (!(int.TryParse(Minutes, out int minute)))
						return null;

					var currentHour = GetThisHourSchedule(now, minute);
					// Only whole minutes are compared. With Minutes "15", now 10:15:30 returns
					// 10:15:00, while 10:16 returns 11:15.
					return now.Minute <= minute ? currentHour : currentHour.AddHours(1);

				case TimeInterval.Daily:
					var thisDay = GetTodaySchedule(now);
					// Next includes the scheduled instant and LastExecution excludes it. At
					// exactly the daily time, next is today and last is yesterday.
					return now <= thisDay ? thisDay : thisDay.AddDays(1);

				case TimeInterval.Weekly:
					var thisWeek = GetThisWeekSchedule(now);
					return now <= thisWeek ? thisWeek : thisWeek.AddDays(7);

				case TimeInterval.Monthly:
					// For a late day, AddMonths clamps to the month's last day: January 31 plus
					// one month gives February 28 or 29.
					var thisMonth = now.SetDayOfMonth(DayOfMonth).SetTime(TimeOfDay);
					return now <= thisMonth ? thisMonth : thisMonth.AddMonths(1);

				default:
					return null;
			}
		}

		/// <summary>
		/// Get last execution date/time.
		/// </summary>
		/// <param name="now"></param>
		/// <returns></returns>
		public DateTime? LastExecution(DateTime now)
		{
			switch (Frequency)
			{
				case TimeInterval.Once:
					var onceSchedule = GetOnceSchedule();
					if (!onceSchedule.HasValue || onceSchedule.Value > now)
						return null;
					return onceSchedule;

				case TimeInterval.Hourly:
					if (!(int.TryParse(Minutes, out int minute)))
						return null;

					var currentHour = GetThisHourSchedule(now, minute);
					// Unlike the other frequencies this uses >=, so at the scheduled minute Next
					// and Last return the same instant.
					return now.Minute >= minute ? currentHour : currentHour.AddHours(-1);

				case TimeInterval.Daily:
					var thisDay = GetTodaySchedule(now);
					return now > thisDay ? thisDay : thisDay.AddDays(-1);

				case TimeInterval.Weekly:
					var thisWeek = GetThisWeekSchedule(now);
					return now > thisWeek ? thisWeek : thisWeek.AddDays(-7);

				case TimeInterval.Monthly:
					var thisMonth = now.SetDayOfMonth(DayOfMonth).SetTime(TimeOfDay);
					return now > thisMonth ? thisMonth : thisMonth.AddMonths(-1);

				default:
					return null;
			}
		}

		private DateTime? GetOnceSchedule()
		{
			if (Date == null)
				return null;

			// Only the date part of Date is kept; the time always comes from TimeOfDay.
			var result = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day)
				.SetTime(TimeOfDay);
			return result;
		}

		private DateTime GetThisWeekSchedule(DateTime now)
		{
			// The cast turns Weekday into an offset from the Sunday anchor, Sunday 0 through
			// Saturday 6, so Monday adds one day.
			var test = now
				.StartOfWeek(DayOfWeek.Sunday)
				.AddDays((int)Weekday)
				.SetTime(TimeOfDay);
			return test;
		}

		private DateTime GetTodaySchedule(DateTime now)
		{
			return now.SetTime(TimeOfDay);
		}

		private static DateTime GetThisHourSchedule(DateTime now, int minutes)
			=> new DateTime(now.Year, now.Month, now.Day, now.Hour, minutes, 0);
	}
}
