/*
 * Decides whether a given date falls on a configured day of the month, as one kind of rule under
 * the IDate contract. A date matches either by its day number against one or more reference dates,
 * or by equalling the date a helper derives from a configured week and weekday. Reference dates
 * come from the fixed Day setting or from a date property on objects found by a vault search, and
 * only their day numbers are used. The editor attributes show the search settings only for the
 * FromVault type and hide the day and weekday settings then.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    [DataContract]
    [JsonConfEditor(NameMember = "DayOfMonthType")]
    public class MonthlyDate: IDate
    {
        /// <summary>
        /// Chooses where GetDates takes reference dates from; the editor default is Static.
        /// </summary>
        [DataMember(Order = 0, Name = "Type")]
        [JsonConfEditor(Label = "Type", IsRequired = false, DefaultValue = DateType.Static)]
        public DateType DateType { get; set; }

        [DataMember(Order = 1, Name = "DayOfMonthType")]
        [JsonConfEditor(Label = "Type", HelpText = "Should specific date in month or specific weekday be used.", IsRequired = false,
            DefaultValue = DayOfMonthType.SpecificDate,  HideWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
        public DayOfMonthType DayOfMonthType { get; set; }

        [DataMember(Order = 2, Name = "DayOfMonth")]
        [JsonConfIntegerEditor(Label = "Day of month", Min = 1, Max = 31, DefaultValue = 1, Hidden = false,
            HideWhen = ".parent{._children{.key == 'DayOfMonthType' && .value == 'SpecificWeekday' } || ._children{.key == 'Type' && .value == 'FromVault' }}"
        )]
        public int Day { get; set; } = 1;

        [DataMember(Order = 2, Name = "WeekdayOfMonth")]
        [JsonConfEditor(Label = "Weekday of month",  Hidden = true, 
            ShowWhen = ".parent._children{.key == 'DayOfMonthType' && .value == 'SpecificWeekday' }", 
            HideWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
        public WeekdayOfMonth WeekdayOfMonth { get; set; }

        [DataMember(Order = 11, Name = "SearchConditions")]
        [JsonConfEditor(
            Label = "Search conditions",
            HelpText = "Search conditions used to find Date objects in vault.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }"
            )]
        public SearchConditionsJA SearchConditions { get; set; }


        /// <summary>
        /// Passed to the vault search as its time limit in seconds; defaults to 60.
        /// </summary>
        [DataMember(Order = 12, Name = "SearchTimeout")]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to search operation that retrieves max value of property from vault.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }"
            )]
        public int SearchTimeout { get; set; } =60;

        /// <summary>
        /// Property read from each object the search returns; objects without it are skipped.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 13, Name = "DateProperty")]
        [JsonConfEditor(
            Label = "Date property",
            HelpText = "Date property on Date object in vault.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }"
            )]
        public MFIdentifier DateProperty { get; set; }


        public bool DateMatches(Vault vault, DateTime date)
        {
            IEnumerable<DateTime> dates;
            switch (DayOfMonthType)
            {
                case DayOfMonthType.SpecificDate:
                    dates = GetDates(vault);
                    // Only day numbers are compared, so month and year are ignored: with Day 31,
                    // 31 March matches but no day of February does. Any stops at the first hit, so
                    // a vault search is enumerated only as far as needed.
                    return dates.Any(d => date.Day == d.Day);

                case DayOfMonthType.SpecificWeekday:
                    // A missing weekday setting means no date matches rather than an error.
                    if (WeekdayOfMonth == null)
                        return false;
                    // Time of day is dropped on both sides, so only calendar dates are compared.
                    DateTime fromDate = date.Date;
                    DateTime? toDate = DateTimeHelpers.SetDayOfMonth(date, WeekdayOfMonth.WeekOfMonth, WeekdayOfMonth.Weekday)?.Date;
                    // A date the helper cannot produce counts as no match.
                    if (toDate == null)
                        return false;
                    return fromDate == toDate;
                default:
                    throw new Exception(string.Format("Invalid day of month type: {0}.", DayOfMonthType));
            }
        }

        /// <summary>
        /// Supplies the reference dates whose day numbers DateMatches compares: exactly one for
        /// Static, and any number for FromVault, where none means nothing matches.
        /// </summary>
        IEnumerable<DateTime> GetDates(Vault vault)
        {
            switch (this.DateType)
            {
                case DateType.Static:
                    {
                        List<DateTime> result = new List<DateTime>();

                        // Year 1, January only carries the day number; January has 31 days, so any
                        // Day from 1 to 31 fits, while a value outside that range makes the
                        // constructor throw.
                        result.Add(new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, this.Day));

                        return result;
                    }

                case DateType.FromVault:
                    return GetDatesFromVault(vault);

                default:
                    throw new Exception(string.Format("Invalid type of date type: {0}.", this.DateType));
            }
        }

        /// <summary>
        /// Iterator, so the search runs only when the result is first enumerated, and again on each
        /// new enumeration.
        /// </summary>
        IEnumerable<DateTime> GetDatesFromVault(Vault vault)
        {
            // Runs the configured conditions against latest versions, using SearchTimeout as the
            // limit.
            var dates = new MFSearchBuilder(vault, this.SearchConditions.ToApiObject(vault))
                .FindEx(MFSearchFlags.MFSearchFlagReturnLatestVersion, false, 0, this.SearchTimeout);

            foreach (var date in dates)
            {
                // Skip objects that do not have the property set.
                if (date is null || !date.HasProperty(this.DateProperty))
                    continue;

                // The success flag is not used; a missing value shows up as a null propertyValue
                // and is handled next.
                date.TryGetProperty(this.DateProperty, out var propertyValue);

                // A null conversion result skips the object instead of failing the whole search.
                var dateValue = propertyValue?.TypedValue.ToDateTime();
                if (dateValue == null)
                    continue;

                yield return dateValue.Value;
            }

            yield break;
        }
    }
}
