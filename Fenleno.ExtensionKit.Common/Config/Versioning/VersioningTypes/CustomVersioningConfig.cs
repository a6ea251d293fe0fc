/*
 * Versioning settings for free-form custom version strings, producing CustomNumbering values in
 * three ways: a fixed static value, the highest value already stored in the vault, or the next
 * value after a given one. The Numbered-only fields hold the default start value, the regex that
 * picks the part to increment, the step, and the integer bounds. Every CustomNumbering it creates
 * gets the NumberFormat from the base class and the configured IntegerMin and IntegerMax.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes
{
    /// <summary>
    /// Type for what to do when updating data.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public class CustomVersioningConfig : VersioningConfig<string>
    {
        /// <summary>
        /// Fixed value to set.
        /// </summary>
        [DataMember(Order = 1, Name = "StaticValue")]
        [TextEditor(Label = "Static value", Hidden = false, HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public override string StaticValue { get; set; } = null;

        /// <summary>
        /// Default value if none exist in vault.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultCustomValue")]
        [TextEditor(Label = "Default value", HelpText = "Default value to use when none found in vault.", Hidden = true, ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public string DefaultCustomValue { get; set; } = null;

        /// <summary>
        /// Regex expression for extracting numbered value.
        /// </summary>
        [DataMember(Order = 11, Name = "IncrementPartRegex")]
        [TextEditor(IsRequired = false, DefaultValue = ".*", Label = "Increment part regex", HelpText = "Regex expression for extracting version part that will be incremented when calculating numbered value from max value in vault or default value. Regex should extract either a letter or integer number.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public string IncrementPartRegex { get; set; } = ".*";

        /// <summary>
        /// Increment value part.
        /// </summary>
        [DataMember(Order = 12, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int ValueIncrement { get; set; } = 1;

        /// <summary>
        /// Integer part min value.
        /// </summary>
        [DataMember(Order = 13, Name = "IntegerMin")]
        [JsonConfIntegerEditor(Label = "Integer min value", HelpText = "Integer min value.", DefaultValue = 0, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int IntegerMin { get; set; } = 0;

        /// <summary>
        /// Integer part max value.
        /// </summary>
        [DataMember(Order = 14, Name = "IntegerMax")]
        [JsonConfIntegerEditor(Label = "Integer max value", HelpText = "Integer max value.", DefaultValue = int.MaxValue, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int IntegerMax { get; set; } = int.MaxValue;
        /// <summary>
        /// Starts from DefaultCustomValue when curr is null or not a CustomNumbering; that start
        /// value is returned without being incremented.
        /// </summary>
        public override INumbering Next(INumbering curr, ObjVerEx obj, MFIdentifier prop) // Calculate next if type is custom
        {
            switch (curr)
            {
                case CustomNumbering currNum:
                    {
                        // Copies the current numbering with its own format and bounds, so curr
                        // itself is left unchanged by the increment below.
                        var nextNumbering = currNum != null ? new CustomNumbering(currNum.ValueStr, currNum.NumberFormat, currNum.IntegerMinValue, currNum.IntegerMaxValue) : null;

                        // The step and the regex are passed as strings, e.g. with the defaults as
                        // "1" and ".*".
                        nextNumbering?.Increment(new[] { $"{ValueIncrement}", IncrementPartRegex });
                        return nextNumbering;
                    }
                default:
                    return new CustomNumbering(valueStr: DefaultCustomValue, numberFormat: NumberFormat, integerMinValue: IntegerMin, integerMaxValue: IntegerMax);
            }
        }
        /// <summary>
        /// Returns the highest matching value stored for prop among the objects found by the
        /// grouping search, or null when none is found.
        /// </summary>
        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var regex = new System.Text.RegularExpressions.Regex(IncrementPartRegex);
            var search = GroupingSearchConditions(obj, prop);
            // Keeps only non-blank property texts that match IncrementPartRegex; a null search
            // gives null here, and that becomes an empty list below.
            var vals = search != null ?
                search
                .FindEx(MFilesAPI.MFSearchFlags.MFSearchFlagNoPhantoms, false, 0, SearchTimeout)
                ?.Select(o => o != null ? o.GetPropertyText(prop) : null)
                ?.Where(v => !string.IsNullOrWhiteSpace(v) && regex.IsMatch(v))
                ?.ToList() : null;

            vals = vals ?? new System.Collections.Generic.List<string>(); //Dummy no results

            if (!vals.Any())
            {
                return null;
            }

            // Takes the regex-matched part of each value, which is the part that will be compared.
            var incrementParts = vals
                .Select(v => regex.Match(v))
                .Select(m => m.Value)
                .ToList();

            // The first extracted part decides how all parts are sorted.
            var valStr = incrementParts.FirstOrDefault();

            // Integer parts are sorted by numeric value, so "12" ranks above "9", which a string
            // sort would reverse.
            if (int.TryParse(valStr, out var valInt)) // Numbers
            {
                // Other extracted parts that are not integers are left out.
                incrementParts = incrementParts.Where(v => int.TryParse(v, out _)).Select(v => int.Parse(v)).OrderByDescending(v => v).Select(v => v.ToString()).ToList();
            }
            else if (CustomNumbering.IsValidString(valStr, CustomNumbering.Charset, out var valSet))
            {
                // Parts made only of characters from CustomNumbering.Charset are sorted as
                // strings, in descending order.
                incrementParts = incrementParts.OrderByDescending(v => v).ToList();
            }
            else if (CustomNumbering.TryGetCharAndNumPart(valStr, out var prefix, out var suffix))
            {
                // Mixed parts are sorted by their letter part first, then by their digit part,
                // both descending; if no branch applies, the parts keep their search order.
                incrementParts = incrementParts.Where(v => v != null).OrderByDescending(CustomNumbering.TryGetCharPart).ThenByDescending(CustomNumbering.TryGetDigitPart).ToList();
            }

            var valKey = incrementParts.FirstOrDefault();

            // Puts the highest part into the first matched value, replacing only the first regex
            // match. Example: values "A-3" and "A-12" with regex \d+ give parts "3" and "12", so
            // the result is "A-12".
            var val = valKey != null ? regex.Replace(vals.First(), valKey, 1) : null;

            if (!string.IsNullOrWhiteSpace(val))
            {
                return new CustomNumbering(val, NumberFormat, IntegerMin, IntegerMax);
            }
            return null;
        }

        /// <summary>
        /// Gives null when no StaticValue is set, so callers can tell that no static version is
        /// configured.
        /// </summary>
        public override INumbering CalculateStaticVersion() // Calculate if static type
        {
            return StaticValue != null ? new CustomNumbering(StaticValue, NumberFormat, IntegerMin, IntegerMax) : null;
        }
    }
}
