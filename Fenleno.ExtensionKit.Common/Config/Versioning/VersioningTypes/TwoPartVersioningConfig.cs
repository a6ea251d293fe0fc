/*
 * Configures version values in major.minor form, either as a fixed static value or as a numbered
 * value derived from what is already in the vault. GetMaxFromVault searches the vault, parses each
 * object's property text as a version and returns the highest one. Next then steps that value by
 * an offset built from IncrementPart and ValueIncrement, or falls back to DefaultTwoPartValue when
 * it gets no two-part numbering. CalculateStaticVersion builds the numbering from StaticValue.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes
{
    /// <summary>
    /// nameof(ValueType) evaluates to "ValueType", the serialized member inherited from the base.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(ValueType))]
    public class TwoPartVersioningConfig : VersioningConfig<string>
    {
        /// <summary>
        /// Same text as the literal defaults of StaticValue and DefaultTwoPartValue below.
        /// </summary>
        public const string Default = "1.0";

        /// <summary>
        /// The editor mask accepts only digits, a dot, then digits, for example "1.0" or "12.3".
        /// The field is hidden when ValueType is Numbered.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(StaticValue))]
        [TextEditor(
            Label = "Static value",
            RegExMask = @"^\d+\.\d+$",
            IsRequired = false,
            DefaultValue = "1.0",
            Hidden = false,
            HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public override string StaticValue { get; set; } = "1.0";

        /// <summary>
        /// Used by Next only when it is given no two-part numbering; it is returned as is, without
        /// the increment applied.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(DefaultTwoPartValue))]
        [TextEditor(
            Label = "Default value",
            HelpText = "Default value to use none found in vault.",
            RegExMask = @"^\d+\.\d+$",
            IsRequired = false,
            DefaultValue = "1.0",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
        )]
        public string DefaultTwoPartValue { get; set; } = "1.0";

        /// <summary>
        /// Stored under the key NumberPartIncrement, not the property name; it has no initializer.
        /// </summary>
        [DataMember(Order = 11, Name = "NumberPartIncrement")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = TwoPartNumberPart.Major,
            Label = "Increment version part",
            HelpText = "Version part that will be incremented when calculating numbered value from max value in vault or default value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
        )]
        public TwoPartNumberPart IncrementPart { get; set; }

        [DataMember(Order = 12, Name = nameof(ValueIncrement))]
        [JsonConfIntegerEditor(
            Label = "Increment value",
            IsRequired = false,
            DefaultValue = 1,
            HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
        )]
        public int ValueIncrement { get; set; } = 1;

        /// <summary>
        /// Computed, not serialized; it encodes the configured step as a two-part version string
        /// for TwoPartNumbering.Increment.
        /// </summary>
        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                // With ValueIncrement 2, Major gives "2.0" and Minor gives "0.2".
                switch (IncrementPart)
                {
                    case TwoPartNumberPart.Major:
                        return $"{ValueIncrement}.0";
                    case TwoPartNumberPart.Minor:
                        return $"0.{ValueIncrement}";
                }
                // Reached for any IncrementPart other than Major or Minor. Next reads this
                // property only when it has a current numbering, so that is the only case where
                // the exception is raised.
                throw new ArgumentOutOfRangeException(nameof(IncrementPart), "Invalid version part set in configuration.");
            }
        }

        /// <summary>
        /// Returns the same instance it was given, after calling Increment on it, when num is a
        /// TwoPartNumbering.
        /// </summary>
        public override INumbering Next(INumbering num, ObjVerEx obj, MFIdentifier prop)
        {
            // A null num, or one of another numbering type, leaves curr null here.
            var curr = num as TwoPartNumbering;
            if (curr != null)
                curr.Increment(Increment);

            // The default is not incremented, so with an empty vault the first numbered value
            // equals DefaultTwoPartValue, for example "1.0".
            curr ??= new TwoPartNumbering(DefaultTwoPartValue, NumberFormat);
            return curr;
        }

        public override INumbering CalculateStaticVersion()
        {
            // A null StaticValue yields null instead of a numbering.
            if (StaticValue != null)
                return new TwoPartNumbering(StaticValue, NumberFormat);
            return null;
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            // Any null along the chain, such as no search conditions or no results, makes max
            // null. FindEx runs with relevancy ranking disabled and SearchTimeout passed as its
            // timeout.
            var max = GroupingSearchConditions(obj, prop)?
                .FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout)?
                .Select(o => {
                    var s = o?.GetPropertyText(prop);
                    // An empty string never parses, so objects without the property are dropped by
                    // the null filter.
                    if (s == null) s = "";
                    // Version.TryParse needs at least major.minor, so "7" is skipped, and it
                    // compares parts as numbers: among "1.9", "1.10" and "2.0" the maximum is 2.0,
                    // and "1.10" ranks above "1.9". Any build or revision part is parsed but
                    // ignored.
                    if (Version.TryParse(s, out Version v))
                        return v;
                    return null;
                })
                .Where(v => v != null)
                .OrderByDescending(v => v.Major)
                .ThenByDescending(v => v.Minor)
                .FirstOrDefault();
            // Null when no property value parsed, which leaves it to the caller to use a default.
            if (max != null)
                return new TwoPartNumbering(max.Major, max.Minor, NumberFormat);
            return null;
        }
    }
}
