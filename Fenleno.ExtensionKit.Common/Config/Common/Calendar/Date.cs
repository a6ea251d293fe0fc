/*
 * Decides whether a given day matches a configured calendar date, taken either from a fixed day
 * set on the rule or from a date property read off objects found by a vault search. The DateType
 * member picks the branch in both DateMatches and Get. Only the calendar day takes part in every
 * comparison, so the time of day never affects the result. Vault dates come from a lazy iterator,
 * so the search runs only while the caller enumerates it.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFiles.VAF.Extensions;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    [DataContract]
    [JsonConfEditor(NameMember = "Type")]
    public class Date : IDate
    {
        /// <summary>
        /// Selects the source of the date; every switch in the class branches on it, and values
        /// outside Static and FromVault throw.
        /// </summary>
        [DataMember(Order = 0, Name = "Type")]
        [JsonConfEditor(Label = "Type",
                    HelpText = "Is date statically defined on rule or its stored on object in vault.",
                    IsRequired = false,
                    DefaultValue = DateType.Static)]
        public DateType DateType { get; set; }

        /// <summary>
        /// Serialized under the key "Date" and hidden in the editor when the type is FromVault,
        /// since only the Static branch reads it.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Date))]
        [JsonConfEditor(Label = "Date",
                    TypeEditor = "date",
                    Hidden = false,
                    HideWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
        public DateTime? Day { get; set; }

        [DataMember(Order = 11, Name = nameof(SearchConditions))]
        [JsonConfEditor(Label = "Search conditions",
                    HelpText = "Search conditions used to find Date objects in vault.",
                    Hidden = true,
                    ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
        public SearchConditionsJA SearchConditions { get; set; }

        /// <summary>
        /// Passed as the timeout argument of the vault search; the editor limits it to 1 through 90
        /// seconds, with 60 as the default.
        /// </summary>
        [DataMember(Order = 12, Name = nameof(SearchTimeout))]
        [JsonConfIntegerEditor(Label = "Search timeout (sec)",
                    DefaultValue = 60,
                    Min = 1,
                    Max = 90,
                    IsRequired = false,
                    HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \n" +
                               "This timeout is applied to search operation that retrieves max value of property from vault.",
                    Hidden = true,
                    ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
        public int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// Names the property read from each found object; objects lacking it or holding an empty
        /// value are skipped.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 13, Name = nameof(DateProperty))]
        [JsonConfEditor(Label = "Date property",
                    HelpText = "Date property on Date object in vault.",
                    Hidden = true,
                    ShowWhen = ".parent._children{.key == 'Type' && .value == 'FromVault' }")]
        public MFIdentifier DateProperty { get; set; }

        /// <summary>
        /// Compares calendar days only: a configured day at 14:00 and a checked date at 09:30 on
        /// the same day give true.
        /// </summary>
        public bool DateMatches(Vault vault, DateTime date)
        {
            switch (DateType)
            {
                case DateType.Static:
                    var dateOnly = date.Date;
                    var dayDate = Day?.Date;

                    // A Static date with no day set never matches.
                    if (!dayDate.HasValue)
                        return false;

                    return dateOnly == dayDate.Value;

                case DateType.FromVault:
                    var dates = Get(vault);

                    // Treats a null result as no dates, so the check returns false rather than
                    // failing.
                    if (dates == null)
                        dates = new List<DateTime>();

                    // Any stops at the first matching day, so the remaining search results are not
                    // read.
                    return dates.Any(d => d.Date == date.Date);

                default:
                    throw new Exception($"Invalid date type: {DateType}.");
            }
        }

        private IEnumerable<DateTime> Get(Vault vault)
        {
            switch (DateType)
            {
                // Returns null when no day is set, otherwise a one-item list holding the stored
                // day with its time kept.
                case DateType.Static:
                    if (!Day.HasValue)
                        return null;

                    var result = new List<DateTime>();
                    result.Add(Day.Value);
                    return result;
                case DateType.FromVault:
                    return GetDatesFromVault(vault);
                default:
                    throw new Exception($"Unsupported date type: {DateType}.");
            }
        }

        /// <summary>
        /// As an iterator, none of this body runs, including building the search conditions and
        /// running the search, until the sequence is first enumerated.
        /// </summary>
        private IEnumerable<DateTime> GetDatesFromVault(Vault vault)
        {
            SearchConditions sc = SearchConditions.ToApiObject(vault);
            var res = new MFSearchBuilder(vault, sc).FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, this.SearchTimeout);

            foreach (var obj in res)
            {
                if (obj == null)
                    continue;

                if (!obj.HasProperty(DateProperty))
                    continue;

                obj.TryGetProperty(DateProperty, out var propValue);

                var date = (propValue == null) ? (DateTime?)null : propValue.TypedValue.ToDateTime();

                if (!date.HasValue)
                    continue;

                yield return date.Value;
            }
        }
    }
}
