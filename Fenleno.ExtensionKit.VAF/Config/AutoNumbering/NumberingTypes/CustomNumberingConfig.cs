/*
 * Computes the next value for free-form numbering, where a regex selects the part of the text that
 * gets incremented. When a current value exists, a copy of it is incremented and keeps that
 * value's own format and range. Otherwise the start value is DefaultCustomValue or, when numbering
 * starts from the vault, the largest value found by a grouped search, incremented once. Values
 * built from defaults or vault results get this configuration's NumberFormat and
 * IntegerMin..IntegerMax.
 */
using MFiles.VAF.Configuration;
using MFilesAPI.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes
{
    [DataContract]
    public class CustomNumberingConfig : AutoNumberingTypeConfig
    {
        /// <summary>
        /// The default regex '.*' matches the whole of a non-empty value, so the whole text is the
        /// increment part unless a narrower pattern is set.
        /// </summary>
        private string regexString = ".*";
        private int valueIncrement = 1;
        /// <summary>
        /// IntegerMax defaults to int.MaxValue and IntegerMin to 0; both are handed to each
        /// CustomNumbering built from defaults or vault results.
        /// </summary>
        private int integerMax = int.MaxValue;
        [MFiles.VAF.Configuration.TextEditor(Label = "Default value", HelpText = "Default value to use when version is not set.")]
        [DataMember(Order = 1, Name = "DefaultCustomValue")]
        public string DefaultCustomValue { get; set; }

        [MFiles.VAF.Configuration.TextEditor(IsRequired = false, DefaultValue = ".*", Label = "Increment part regex", HelpText = "Regex that extracts value part to increment.")]
        [DataMember(Order = 3, Name = "IncrementPartRegex")]
        public string IncrementPartRegex { get => regexString; set => regexString = value; }

        [MFiles.VAF.Configuration.JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be used when calculating next value.")]
        [DataMember(Order = 4, Name = "ValueIncrement")]
        public override int ValueIncrement { get => valueIncrement; set => valueIncrement = value; }

        [MFiles.VAF.Configuration.JsonConfIntegerEditor(Label = "Min integer value", HelpText = "Minimum value of integer part of version. Decrementing minimum value will overflow to maximum value.", DefaultValue = 0, IsRequired = false)]
        [DataMember(Order = 5, Name = "IntegerMin")]
        public int IntegerMin { get; set; }

        [MFiles.VAF.Configuration.JsonConfIntegerEditor(Label = "Max integer value", HelpText = "Minimum value of integer part of version. Incrementing maximum value will overflow to minimum value.", DefaultValue = int.MaxValue, IsRequired = false)]
        [DataMember(Order = 6, Name = "IntegerMax")]
        public int IntegerMax { get => integerMax; set => integerMax = value; }

        protected override INumbering CalculateNextVersion(INumbering curr, MFiles.VAF.Common.ObjVerEx obj, MFiles.VAF.Configuration.MFIdentifier prop)
        {
            // A current value of another numbering type is treated like no value, so the default
            // or vault start value is used instead.
            var current = curr as CustomNumbering;
            // The increment runs on a new instance built from curr's text, format and range, so
            // the object passed in is not the one incremented.
            CustomNumbering version = current != null
                ? new CustomNumbering(current.ValueStr, current.NumberFormat, current.IntegerMinValue, current.IntegerMaxValue)
                : null;

            // The step is passed as text, e.g. a ValueIncrement of 5 becomes "5", together with
            // the regex that picks the part to change.
            version?.Increment(ValueIncrement.ToString(), IncrementPartRegex);

            return version ?? GetDefaultValue(obj, prop);
        }

        private CustomNumbering GetDefaultValue(MFiles.VAF.Common.ObjVerEx obj, MFiles.VAF.Configuration.MFIdentifier prop)
        {
            // With a static start the default value is returned as is, without an increment, so
            // the first number equals DefaultCustomValue.
            if (StartNumberingFrom == StartNumberingFrom.DefaultValue)
            {
                return new CustomNumbering(DefaultCustomValue, NumberFormat, IntegerMin, IntegerMax);
            }

            // If the vault holds no matching value, the default value is used, again without an
            // increment.
            var maxNumbering = GetMaxFromVault(obj, prop);
            if (maxNumbering == null)
            {
                return new CustomNumbering(DefaultCustomValue, NumberFormat, IntegerMin, IntegerMax);
            }

            // The vault maximum is an existing value, so it is incremented once to give the next
            // one.
            maxNumbering.Increment(ValueIncrement.ToString(), IncrementPartRegex);
            return maxNumbering as CustomNumbering;
        }

        public override INumbering GetMaxFromVault(MFiles.VAF.Common.ObjVerEx obj, MFiles.VAF.Configuration.MFIdentifier prop)
        {
            // Built from configuration; an invalid pattern makes the Regex constructor throw
            // ArgumentException before any search runs.
            var regex = new Regex(IncrementPartRegex);
            var search = GroupingSearchConditions(obj, prop);
            // Relevancy ranking is off and the search stops after SearchTimeout seconds; a null
            // search yields null items, which the chain below turns into an empty list.
            var items = search?.FindEx(MFilesAPI.MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout);
            // Only values whose property text is non-blank and contains a regex match are kept; a
            // null object gives null text and is dropped.
            var values = items?.Select(o => o?.GetPropertyText(prop))
                           .Where(v => !string.IsNullOrWhiteSpace(v) && regex.IsMatch(v))
                           .ToList() ?? new List<string>();

            // With nothing to compare, null tells the caller to fall back to its default value.
            if (!values.Any())
            {
                return null;
            }

            // Only the first match in each value takes part in the ranking; with the default '.*'
            // that is the whole text.
            var parts = values.Select(v => regex.Match(v).Value)
                            .ToList();

            // Example with regex \d+ and values "DOC-007" and "DOC-012": the parts are "007" and
            // "012", val is "007", the integer branch puts "12" first, and the result text is
            // "DOC-12".
            var val = parts.FirstOrDefault();

            // The first matched part decides how all parts are sorted: numerically, as characters
            // of the charset, or by character part and then digit part. If it fits none of these,
            // the search order is kept. Later parts that are not integers are left out.
            if (int.TryParse(val, out int n))
            {
                // Parsing and then printing drops leading zeros, so "007" ranks and prints as "7".
                parts = parts.Where(v => int.TryParse(v, out _)).Select(v => int.Parse(v))
                               .OrderByDescending(v => v)
                               .Select(v => v.ToString())
                               .ToList();
            }
            else if (CustomNumbering.IsValidString(val, CustomNumbering.Charset, out IEnumerable<int> chars))
            { // string
                // Longer strings rank higher, then string comparison decides: "AB", "Z", "AA" are
                // ordered as "AB", "AA", "Z".
                parts = parts.OrderByDescending(v => v.Length).ThenByDescending(v => v).ToList();
            }
            else if (CustomNumbering.TryGetCharAndNumPart(val, out string charPart, out int? numPart))
            {
                // Parts are ranked by the value TryGetCharPart returns for each string first, and
                // by the value TryGetDigitPart returns second.
                parts = parts.Where(v => v != null)
                               .OrderByDescending(CustomNumbering.TryGetCharPart)
                               .ThenByDescending(CustomNumbering.TryGetDigitPart).ToList();
            }

            // The largest part replaces the first match in the first found value, so the rest of
            // that value serves as the template.
            string newVal = parts.FirstOrDefault() != null ? regex.Replace(values.First(), parts.First(), 1) : null;

            // A null or blank result is reported like an empty search, so the caller uses its
            // default value.
            if (string.IsNullOrWhiteSpace(newVal))
            {
                return null;
            }

            // The rebuilt text gets this configuration's format and integer range, not those of
            // the object it came from.
            return new CustomNumbering(newVal, NumberFormat, IntegerMin, IntegerMax);
        }
    }
}
