/*
 * Computes string version values for a custom versioning type, in one of two modes chosen by
 * ValueType: a fixed StaticValue, or a numbered value taken from the vault. In numbered mode,
 * GetMaxFromVault searches the vault for property texts that match IncrementPartRegex, ranks the
 * matched parts and builds a numbering from the best one. Next then increments a copy of that
 * numbering, or starts from DefaultCustomValue when it gets no CustomNumbering. Every numbering
 * built here gets the same NumberFormat, IntegerMin and IntegerMax.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public class CustomVersioningConfig
        : VersioningConfig<string>
    {
        public CustomVersioningConfig() : base()
        { }

        #region Properties

        /// <summary>
        /// Hidden in the editor once ValueType is Numbered, so only static mode exposes it.
        /// </summary>
        [DataMember(Order = 1, Name = "StaticValue")]
        [TextEditor(
            Label = "Static value",
            Hidden = false,
            HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public override string StaticValue { get; set; }

        /// <summary>
        /// Shown only in numbered mode, and used by Next when no current CustomNumbering is
        /// supplied.
        /// </summary>
        [DataMember(Order = 2, Name = "DefaultCustomValue")]
        [TextEditor(
            Label = "Default value",
            HelpText = "Default value to use when none found in vault.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public string DefaultCustomValue { get; set; }

        /// <summary>
        /// The default ".*" makes the whole property text the part to increment, since Match
        /// returns the entire string from its start.
        /// </summary>
        [DataMember(Order = 11, Name = "IncrementPartRegex")]
        [TextEditor(IsRequired = false, DefaultValue = @".*",
            Label = "Increment part regex",
            HelpText = "Regex expression for extracting version part that will be incremented " +
                "when calculating numbered value from max value in vault or default value. " +
                "Regex should extract either a letter or integer number.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public string IncrementPartRegex { get; set; } = @".*";

        [DataMember(Order = 12, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(
            Label = "Increment value",
            IsRequired = false,
            DefaultValue = 1,
            HelpText = "Increment that will be applied when calculating numbered value from max " +
                "value in vault or default value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int ValueIncrement { get; set; } = 1;

        [DataMember(Order = 13, Name = "IntegerMin")]
        [JsonConfIntegerEditor(
            Label = "Integer min value",
            HelpText = "Integer min value.",
            DefaultValue = 0,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int IntegerMin { get; set; } = 0;

        [DataMember(Order = 14, Name = "IntegerMax")]
        [JsonConfIntegerEditor(
            Label = "Integer max value",
            HelpText = "Integer max value.",
            DefaultValue = Int32.MaxValue,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int IntegerMax { get; set; } = Int32.MaxValue;

        #endregion

        #region Service methods
        public override INumbering Next(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            CustomNumbering customNum = curr as CustomNumbering;
            // A new instance is built from curr's values, so Increment runs on that copy and not
            // on the caller's object.
            customNum = customNum == null
                ? null
                : new CustomNumbering(customNum.ValueStr, customNum.NumberFormat, customNum.IntegerMinValue, customNum.IntegerMaxValue);

            if (customNum != null)
            {
                // The increment goes in as a string together with the regex, both in one string
                // array.
                customNum.Increment(new[]
                {
                    ValueIncrement.ToString(),
                    IncrementPartRegex
                });
            }

            // When curr is null or not a CustomNumbering, no increment happens and the configured
            // default value is returned instead.
            if (customNum == null)
            {
                customNum = new CustomNumbering(
                    str: DefaultCustomValue,
                    format: NumberFormat,
                    minValue: IntegerMin,
                    maxValue: IntegerMax);
            }

            return customNum;
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            // An invalid pattern makes the Regex constructor throw here, before any search runs.
            Regex regex = new Regex(IncrementPartRegex);

            var searchBuilder = GroupingSearchConditions(obj, prop);
            // The null-conditional chain leaves values null if no search builder or result is
            // produced, and blank texts and texts the regex does not match are dropped.
            var values = searchBuilder
                ?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout)
                ?.Select(o => o?.GetPropertyText(prop))
                .Where(v => string.IsNullOrWhiteSpace(v) == false && regex.IsMatch(v))
                .ToList();
            if (values == null) values = new List<string>();

            List<string> parts = values;
            // Null tells the caller that no usable value exists in the vault.
            if (parts.Any() == false) return null;

            {
                parts = parts.Select(v => regex.Match(v).Value).ToList();
                var first = parts.FirstOrDefault();

                // The first part decides how all parts are ranked; if none of the three branches
                // applies, the parts keep search order.
                if (int.TryParse(first, out _))
                {
                    // Parts are ranked numerically and non-integers are dropped, so "9" and "10"
                    // give "10" first, not the "9" a string sort would give.
                    parts = parts.Where(v => int.TryParse(v, out _)).Select(v => int.Parse(v)).OrderByDescending(v => v).Select(v => v.ToString()).ToList();
                }
                else if (CustomNumbering.IsValidString(first, CustomNumbering.Charset, out _))
                {
                    parts = parts.OrderByDescending(v => v).ToList();
                }
                else if (CustomNumbering.TryGetCharAndNumPart(first, out _, out _))
                {
                    parts = parts.Where(v => v != null)
                             .OrderByDescending(CustomNumbering.TryGetCharPart)
                             .ThenByDescending(CustomNumbering.TryGetDigitPart)
                             .ToList();
                }
            }

            // The top-ranked part goes into the first found value in place of its first match;
            // with regex \d+ and values "A-3", "A-7", match is "7" and newValue is "A-7".
            string match = parts.FirstOrDefault();
            string newValue = match == null ? null : regex.Replace(values.First(), match, 1);

            if (!string.IsNullOrWhiteSpace(newValue))
            {
                return new CustomNumbering(
                    str: newValue,
                    format: NumberFormat,
                    minValue: IntegerMin,
                    maxValue: IntegerMax);
            }

            return null;
        }

        #endregion

        public override INumbering CalculateStaticVersion()
        {
            // A null StaticValue yields no numbering at all, while an empty string still builds
            // one.
            if (StaticValue != null)
            {
                return new CustomNumbering(
                    StaticValue,
                    NumberFormat,
                    IntegerMin,
                    IntegerMax);
            }

            return null;
        }


    }
}
