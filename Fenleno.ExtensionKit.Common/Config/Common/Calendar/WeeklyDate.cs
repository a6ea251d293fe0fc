using System;
using System.Runtime.Serialization;
using MFilesAPI;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
	/// <summary>
	/// Represents weekly date.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = nameof(Weekday))]
	public class WeeklyDate : IDate
	{
		/// <summary>
		/// Nullable so the editor can leave it empty; a null weekday never matches a date and is
		/// skipped by the helper.
		/// </summary>
		private DayOfWeek? _weekday = DayOfWeek.Monday;

		/// <summary>
		/// Weekday.
		/// </summary>
		[DataMember(Order = 1, Name = "Weekday")]
		[JsonConfEditor(Label = "Weekday", HelpText = "Which day of the week is used.", IsRequired = true)]
		public DayOfWeek? Weekday { get => _weekday; set => _weekday = value; }

		/// <summary>
		/// See <see cref="IDate.DateMatches" />-
		/// </summary>
		/// <param name="vault"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public bool DateMatches(Vault vault, DateTime date) => date.DayOfWeek == Weekday;
	}
}
