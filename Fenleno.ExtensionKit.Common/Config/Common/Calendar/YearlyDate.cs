using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
	/// <summary>
	/// Represents yearly date.
	/// </summary>
	[DataContract]
	public class YearlyDate : IDate
	{

		/// <summary>
		/// Left unset this holds the enum's zero value; an unknown value makes date matching throw.
		/// </summary>
		private DateType _dateType;

		/// <summary>
		/// Type of date retrieval.
		/// </summary>
		[DataMember(Order = 0, Name = "Type")]
		[JsonConfEditor(Label = "Type", IsRequired = false, DefaultValue = DateType.Static)]
		public DateType DateType { get => _dateType; set => _dateType = value; }


		private Month _month = Month.January;

		/// <summary>
		/// Month.
		/// </summary>
		[DataMember(Order = 1, Name = "Month")]
		[JsonConfEditor(Label = "Month", IsRequired = false, DefaultValue = Month.January, HideWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
		public Month Month { get => _month; set => _month = value; }

		/// <summary>
		/// Not checked against the month, so 31 with a 30-day month throws when the date is built.
		/// </summary>
		private int _day = 1;

		/// <summary>
		/// Day.
		/// </summary>
		[DataMember(Order = 2, Name = "DayOfMonth")]
		[JsonConfIntegerEditor(Label = "Day of month", Min = 1, Max = 31, DefaultValue = 1, HideWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
		public int Day { get => _day; set => _day = value; }

		/// <summary>
		/// Only read for FromVault; it must cast to the collection adaptor type or matching throws.
		/// </summary>
		private SearchConditionsJA _searchConditions;

		/// <summary>
		/// Search conditions.
		/// </summary>
		[DataMember(Order = 11, Name = "SearchConditions")]
		[JsonConfEditor(Label = "Search conditions",
			HelpText = "Search conditions used to find Date objects in vault.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
		public SearchConditionsJA SearchConditions { get => _searchConditions; set => _searchConditions = value; }

		/// <summary>
		/// Passed to the vault search in GetDatesFromVault; its editor is shown by the
		/// StartNumberingFrom key, not by Type.
		/// </summary>
		private int _searchTimeout = 60;

		/// <summary>
		/// Search timeout in seconds. Value should always be between 1 and 90 seconds.
		/// </summary>
		[DataMember(Order = 12, Name = "SearchTimeout")]
		[JsonConfIntegerEditor(Label = "Search timeout (sec)",
			DefaultValue = 60,
			Min = 1,
			Max = 90,
			IsRequired = false,
			HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to search operation that retrieves max value of property from vault.",
			Hidden = true,
			ShowWhen = ".parent { ._children{.key == 'StartNumberingFrom' && .value == 'Vault'} }")]
		public int SearchTimeout { get => _searchTimeout; set => _searchTimeout = value; }

		/// <summary>
		/// Objects without this property, or with an empty value, give no date.
		/// </summary>
		private MFIdentifier _dateProperty;

		/// <summary>
		/// Date property on Date object in vault that contains date.
		/// </summary>
		[DataMember(Order = 13, Name = "DateProperty")]
		[MFPropertyDef(AllowEmpty = true)]
		[JsonConfEditor(Label = "Date property",
			HelpText = "Date property on Date object in vault.",
			Hidden = true,
			ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
		public MFIdentifier DateProperty { get => _dateProperty; set => _dateProperty = value; }

		/// <summary>
		/// See <see cref="IDate.DateMatches" />-
		/// </summary>
		/// <param name="vault"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public bool DateMatches(Vault vault, DateTime date)
		{
			// Year is ignored: 25 December matches in every year, both for static and vault dates.
			// FromVault types run a new vault search on every call.
			return GetDates(vault).Any((d) => date.Month == d.Month && date.Day == d.Day);
		}

		/// <summary>
		/// Gets the specified date(s) for value.
		/// </summary>
		/// <param name="vault"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		private IEnumerable<DateTime> GetDates(Vault vault)
		{
			switch (DateType)
			{
				case DateType.Static:
					List<DateTime> dates = new List<DateTime>();
					DateTime minDate = new DateTime(4, 1, 1);
					// Built in year 4, a leap year, so 29 February can be represented here.
					dates.Add(new DateTime(minDate.Year, (int)Month, Day));
					return dates;
				case DateType.FromVault:
					return GetDatesFromVault(vault);
				default:
					throw new Exception($"Invalid type of date type: {DateType}.");
			}
		}

		private IEnumerable<DateTime> GetDatesFromVault(Vault vault)
		{
			// Cast rather than convert; a SearchConditions of another runtime type throws
			// InvalidCastException.
			var search = ((MFJsonCollectionAdaptor<SearchConditions, SearchConditionJA, SearchCondition>)SearchConditions).ToApiObject(vault);

			// Results are yielded lazily, so the search runs only when the caller enumerates and
			// may stop early on the first match.
			var objects = new MFSearchBuilder(vault, search).FindEx((MFSearchFlags)16, false, 0, SearchTimeout);
			foreach (var obj in objects)
			{
				if (obj == null)
					continue;

				if (!obj.HasProperty(DateProperty))
					continue;

				obj.TryGetProperty(DateProperty, out var prop);
				// Properties with no typed value or one that does not convert to a date are
				// skipped.
				var dt = prop == null ? null : ConvertToNetType.ToDateTime(prop.TypedValue);
				if (dt == null)
					continue;

				yield return dt.Value;
			}
		}

	}
}
