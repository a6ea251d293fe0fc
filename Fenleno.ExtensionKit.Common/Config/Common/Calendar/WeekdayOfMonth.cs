/*
 * Pairs a week of the month with a day of the week as one serializable configuration value, each
 * property reading and writing its own backing field.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
	/// <summary>
	/// Represents Week of month.
	/// </summary>
	[DataContract]
	public class WeekdayOfMonth
	{
		/// <summary>
		/// No initializer, so until set this holds the WeekOfMonth member whose value is zero.
		/// </summary>
		private WeekOfMonth _weekOfMonth;
		/// <summary>
		/// Which week of month.
		/// </summary>
		[DataMember(Order = 1, Name = "WeekOfMonth")]
		[JsonConfEditor(Label = "Week of month", HelpText = "Which week of the month is used.", DefaultValue = WeekOfMonth.First)]
		public WeekOfMonth WeekOfMonth { get => _weekOfMonth; set => _weekOfMonth = value; }

		/// <summary>
		/// Starts at Monday, the same value as the editor's DefaultValue for Weekday.
		/// </summary>
		private DayOfWeek _weekday = DayOfWeek.Monday;

		/// <summary>
		/// Day of week.
		/// </summary>
		[DataMember(Order = 2, Name = "Weekday")]
		[JsonConfEditor(Label = "Day of week", HelpText = "Which day of the week is used.", DefaultValue = DayOfWeek.Monday)]
		public DayOfWeek Weekday { get => _weekday; set => _weekday = value; }
	}
}
