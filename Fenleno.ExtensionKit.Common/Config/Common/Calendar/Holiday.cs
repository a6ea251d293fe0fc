/*
 * Decides whether a given date is a national holiday for the configured country, as a serializable
 * configuration item that implements IDate. DateMatches fetches that year's holidays for the
 * country from ApiHelper.GetHolidays as key/date pairs. It then either keeps every entry or only
 * the entries whose keys match the lowercased names of the enum members selected for that country.
 * GetSelectedHolidays chooses which of the four per-country lists supplies those names, based on
 * HolidayCountries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Holidays;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar;

[DataContract]
public class Holiday : IDate
{
	/// <summary>
	/// Member names matter beyond display: GetSelectedHolidays lowercases them and compares them
	/// with the holiday keys, so Goodfriday is matched against the key "goodfriday". Renaming a
	/// member changes which holiday it selects.
	/// </summary>
	public enum HolidaysDatesUk
	{
		[JsonConfEditor(Label = "New Year's Day")]
		Newyearsday,

		[JsonConfEditor(Label = "Good Friday")]
		Goodfriday,

		[JsonConfEditor(Label = "Early May Bank Holiday")]
		Earlymaybankholiday,

		[JsonConfEditor(Label = "Spring Bank Holiday")]
		Springbankholiday,

		[JsonConfEditor(Label = "Christmas Day")]
		Christmasday,

		[JsonConfEditor(Label = "Boxing Day")]
		Boxingday
	}

	public enum HolidaysDatesHr
	{
		[JsonConfEditor(Label = "New Year's Day")]
		Newyearsday,

		[JsonConfEditor(Label = "Epiphany")]
		Epiphany,

		[JsonConfEditor(Label = "Easter")]
		Easter,

		[JsonConfEditor(Label = "Easter Monday")]
		Eastermonday,

		[JsonConfEditor(Label = "Labor Day")]
		Laborday,

		[JsonConfEditor(Label = "Statehood Day")]
		Statehoodday,

		[JsonConfEditor(Label = "Corpus Christi")]
		Corpuschristi,

		[JsonConfEditor(Label = "Day of Antifacist Struggle")]
		Dayofantifaciststruggle,

		[JsonConfEditor(Label = "Homeland Thanksgiving's Day")]
		Homelandthanksgivingsday,

		[JsonConfEditor(Label = "Assumption of Mary")]
		Assumptionofmary,

		[JsonConfEditor(Label = "All Saint's Day")]
		Allsantsday,

		[JsonConfEditor(Label = "Remembrance Day")]
		Remembranceday,

		[JsonConfEditor(Label = "Christmas Day")]
		Christmasday,

		[JsonConfEditor(Label = "St Stephen Day")]
		Ststephenday
	}

	public enum HolidaysDatesSi
	{
		[JsonConfEditor(Label = "New Year's Day")]
		Newyearsday,

		[JsonConfEditor(Label = "Second Day of the New Year")]
		Seconddayofthenewyear,

		[JsonConfEditor(Label = "Prešeren Day")]
		Prešerenday,

		[JsonConfEditor(Label = "Easter")]
		Easter,

		[JsonConfEditor(Label = "Easter Monday")]
		Eastermonday,

		[JsonConfEditor(Label = "Day of Uprising Against Occupation")]
		Dayofuprisingagainstoccupation,

		[JsonConfEditor(Label = "Labor Day")]
		Laborday,

		[JsonConfEditor(Label = "Second Day of the Labor Day Holiday")]
		Seconddayofthelabordayholiday,

		[JsonConfEditor(Label = "Pentecost")]
		Pentecost,

		[JsonConfEditor(Label = "Statehood Day")]
		Statehoodday,

		[JsonConfEditor(Label = "Assumption of Mary")]
		Assumptionofmary,

		[JsonConfEditor(Label = "Reformation Day")]
		Reformationday,

		[JsonConfEditor(Label = "Day of Remembrance for the Dead")]
		Dayofremembranceofthedead,

		[JsonConfEditor(Label = "Christmas Day")]
		Christmasday,

		[JsonConfEditor(Label = "Independence and Unity Day")]
		Independenceandunityday
	}

	public enum HolidaysDatesPl
	{
		[JsonConfEditor(Label = "New Year's Day")]
		Newyearsday,

		[JsonConfEditor(Label = "Epiphany")]
		Epiphany,

		[JsonConfEditor(Label = "Easter")]
		Easter,

		[JsonConfEditor(Label = "Easter Monday")]
		Eastermonday,

		[JsonConfEditor(Label = "State Holiday")]
		Stateholiday,

		[JsonConfEditor(Label = "Constitution Day")]
		Constitutionday,

		[JsonConfEditor(Label = "Pentecost")]
		Pentecost,

		[JsonConfEditor(Label = "Feast of Corpus Christi")]
		Feastofcorpuschristi,

		[JsonConfEditor(Label = "Assumption of Mary")]
		Assumptionofmary,

		[JsonConfEditor(Label = "All Saints' Day")]
		Allsaintsday,

		[JsonConfEditor(Label = "Independence Day")]
		Independenceday,

		[JsonConfEditor(Label = "Christmas Day")]
		Christmasday,

		[JsonConfEditor(Label = "Second Day of Christmastide")]
		Seconddayofchristmastide
	}

	/// <summary>
	/// Chooses both the country passed to ApiHelper.GetHolidays and which per-country list
	/// GetSelectedHolidays reads; the other lists are ignored.
	/// </summary>
	[DataMember(Order = 0, Name = "HolidayCountries")]
	[JsonConfEditor(Label = "Country",
		HelpText = "Select country for national holidays.",
		IsRequired = true, DefaultValue = HolidayCountries.GB)]
	public HolidayCountries HolidayCountries { get; set; }

	/// <summary>
	/// When true, every holiday returned for the country and year counts and the per-country lists
	/// are not used for filtering; when false, only the selected holidays count.
	/// </summary>
	[DataMember(Order = 1, Name = "ExcludeAllHolidays")]
	[JsonConfEditor(Label = "Use all holidays",
		HelpText = "Should all national holidays be used.",
		DefaultValue = true, IsRequired = true)]
	public bool ExcludeAllHolidays { get; set; } = true;

	/// <summary>
	/// The editor shows this list only while ExcludeAllHolidays is false and the country is GB,
	/// which is the combination in which DateMatches filters by it.
	/// </summary>
	[DataMember(Order = 1, Name = "ExcludeHolidayUK")]
	[JsonConfEditor(Label = "Use holidays",
		HelpText = "List of holidays that will be used.",
		ChildName = "Use holiday",
		ShowWhen = ".parent{._children{.key == 'ExcludeAllHolidays' && .value == false} && ._children{.key == 'HolidayCountries' && .value == 'GB' }}"
	)]
	public IEnumerable<HolidaysDatesUk> HolidaysDatesUkList { get; set; }

	[DataMember(Order = 2, Name = "ExcludeHolidaysSI")]
	[JsonConfEditor(Label = "Use holidays",
		HelpText = "List of holidays that will be used.",
		ChildName = "Holiday",
		ShowWhen = ".parent{._children{.key == 'ExcludeAllHolidays' && .value == false} && ._children{.key == 'HolidayCountries' && .value == 'SI' }}"
	)]
	public IEnumerable<HolidaysDatesSi> HolidaysDatesSiList { get; set; }

	[DataMember(Order = 3, Name = "ExcludeHolidaysPL")]
	[JsonConfEditor(Label = "Use holidays",
		HelpText = "List of holidays that will be used.",
		ChildName = "Holiday",
		ShowWhen = ".parent{._children{.key == 'ExcludeAllHolidays' && .value == false} && ._children{.key == 'HolidayCountries' && .value == 'PL' }}"
	)]
	public IEnumerable<HolidaysDatesPl> HolidaysDatesPlList { get; set; }

	[DataMember(Order = 4, Name = "ExcludeHolidaysHR")]
	[JsonConfEditor(Label = "Use holidays",
		HelpText = "List of holidays that will be used.",
		ChildName = "Holiday",
		ShowWhen = ".parent{._children{.key == 'ExcludeAllHolidays' && .value == false} && ._children{.key == 'HolidayCountries' && .value == 'HR' }}"
	)]
	public IEnumerable<HolidaysDatesHr> HolidaysDatesHrList { get; set; }

	public bool DateMatches(Vault vault, DateTime date)
	{
		var result = false;

		// Holidays are fetched for the year of the date being tested, so the lookup covers only
		// that year.
		var holidayDates = ApiHelper.GetHolidays(vault, HolidayCountries.ToString(), date.Year);

		// An unset list yields null, which becomes an empty set here; with ExcludeAllHolidays
		// false, no holiday then matches and the method returns false. GetSelectedHolidays runs
		// even when all holidays are used, so an unsupported country throws either way.
		var compareTo = GetSelectedHolidays() ?? Enumerable.Empty<string>();
		// With ExcludeAllHolidays false, country GB and a list of [Christmasday], compareTo is
		// {"christmasday"}, so only the entry keyed "christmasday" is kept.
		var holidays = ExcludeAllHolidays ? holidayDates.Values : holidayDates.Where(kvp => compareTo.Contains(kvp.Key)).Select(kvp => kvp.Value);

		foreach (var holiday in holidays)
		{
			// Only day, month and year are compared, so the time of day is ignored: 2024-12-25
			// 14:30 matches a holiday dated 2024-12-25. The first match ends the loop.
			if (date.Day != holiday.Day) continue;
			if (date.Month != holiday.Month) continue;
			if (date.Year != holiday.Year) continue;
			result = true;
			break;
		}

		return result;
	}

	/// <summary>
	/// Returns selected list of holidays based selected country.
	/// </summary>
	private IEnumerable<string> GetSelectedHolidays()
	{
		// Each branch returns null when its list is unset; DateMatches treats that null as an
		// empty selection.
		switch (HolidayCountries)
		{
			case HolidayCountries.GB:
				var ukHolidays = HolidaysDatesUkList;
				return ukHolidays?.Select(h => h.ToString().ToLower());
			case HolidayCountries.HR:
				var croatianHolidays = HolidaysDatesHrList;
				return croatianHolidays?.Select(h => h.ToString().ToLower());
			case HolidayCountries.SI:
				var sloveniaHolidays = HolidaysDatesSiList;
				return sloveniaHolidays?.Select(h => h.ToString().ToLower());
			case HolidayCountries.PL:
				var polishHolidays = HolidaysDatesPlList;
				return polishHolidays?.Select(h => h.ToString().ToLower());
			default:
				// Any HolidayCountries value other than the four handled here makes DateMatches
				// throw, because DateMatches always calls this method.
				throw new Exception("Holiday country is not supported");
		}
	}
}
