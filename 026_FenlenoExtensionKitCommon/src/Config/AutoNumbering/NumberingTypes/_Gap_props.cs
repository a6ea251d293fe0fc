// Simple, semantic and custom numbering settings of part 026 (Fenleno.ExtensionKit.Common.Config.AutoNumbering.
// NumberingTypes), missing there beside TwoPartNumberingConfig; part 004 (AutoNumberingConfig, AutoNumber) uses them.
// Written by helper "props" from the older copies in 007 Config/AutoNumbering/NumberingTypes, moved onto
// AutoNumberingTypeConfig and the 026 numbering classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes
{
    [DataContract]
    public class SimpleNumberingConfig : AutoNumberingTypeConfig
    {
        public const int Default = 1;

        [DataMember(Order = 1, Name = "DefaultValue")]
        [JsonConfIntegerEditor(Label = "Default value", HelpText = "Default value to use when version is not set.", IsRequired = false, DefaultValue = Default)]
        public int DefaultValue { get; set; } = Default;

        [DataMember(Order = 3, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label = "Increment value", HelpText = "Increment that will be used when calculating next value.", IsRequired = false, DefaultValue = 1)]
        public override int ValueIncrement { get; set; } = 1;

        /// <summary>
        /// Whole numbers take no format, so this is not written to the configuration.
        /// </summary>
        [IgnoreDataMember]
        public override string NumberFormat { get; set; } = "";

        protected override INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            if (curr is SimpleNumbering simple)
            {
                simple.Increment($"{ValueIncrement}");
                return simple;
            }
            return GetDefaultValue(obj, prop);
        }

        private SimpleNumbering GetDefaultValue(ObjVerEx obj, MFIdentifier prop)
        {
            if (StartNumberingFrom == StartNumberingFrom.Vault && GetMaxFromVault(obj, prop) is SimpleNumbering max)
            {
                max.Increment($"{ValueIncrement}");
                return max;
            }
            return new SimpleNumbering(DefaultValue, NumberFormat);
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var found = GroupingSearchConditions(obj, prop)?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout);
            var max = found?
                .Where(o => o?.ID != obj?.ID || o?.Type != obj?.Type)
                .Select(o => int.TryParse(o?.GetPropertyText(prop), out var n) ? (int?)n : null)
                .Where(v => v.HasValue)
                .OrderByDescending(v => v)
                .FirstOrDefault();
            return max.HasValue ? new SimpleNumbering(max.Value, NumberFormat) : null;
        }
    }

    [DataContract]
    public class SemanticNumberingConfig : AutoNumberingTypeConfig
    {
        public const string Default = "1.0.0";

        [DataMember(Order = 1, Name = nameof(DefaultSemanticValue))]
        [TextEditor(Label = "Default value", HelpText = "Default value to use when version is not set.",
            RegExMask = "^\\d+\\.\\d+\\.\\d+$", IsRequired = false, DefaultValue = Default)]
        public string DefaultSemanticValue { get; set; } = Default;

        [DataMember(Order = 3, Name = "NumberPartIncrement")]
        [JsonConfEditor(IsRequired = false, DefaultValue = SemanticNumberPart.Major, Label = "Increment number part",
            HelpText = "Semantic number part to increment when calculating next value.")]
        public SemanticNumberPart SemanticNumberPart { get; set; }

        [DataMember(Order = 4, Name = nameof(ValueIncrement))]
        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be used when calculating next value.")]
        public override int ValueIncrement { get; set; } = 1;

        [IgnoreDataMember]
        public string Increment
        {
            get
            {
                switch (SemanticNumberPart)
                {
                    case SemanticNumberPart.Major: return $"{ValueIncrement}.0.0";
                    case SemanticNumberPart.Minor: return $"0.{ValueIncrement}.0";
                    case SemanticNumberPart.Patch: return $"0.0.{ValueIncrement}";
                    default: throw new ArgumentOutOfRangeException(nameof(SemanticNumberPart), "Invalid version part set in configuration.");
                }
            }
        }

        protected override INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            if (curr is SemanticNumbering semantic)
            {
                semantic.Increment(Increment);
                return semantic;
            }
            if (StartNumberingFrom == StartNumberingFrom.Vault && GetMaxFromVault(obj, prop) is SemanticNumbering max)
            {
                max.Increment(Increment);
                return max;
            }
            return new SemanticNumbering(DefaultSemanticValue, NumberFormat);
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var found = GroupingSearchConditions(obj, prop)?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout);
            var max = found?
                .Where(o => o?.ID != obj?.ID || o?.Type != obj?.Type)
                .Select(o => Version.TryParse(o?.GetPropertyText(prop) ?? "", out var v) ? v : null)
                .Where(v => v != null)
                .OrderByDescending(v => v.Major).ThenByDescending(v => v.Minor).ThenByDescending(v => v.Build)
                .FirstOrDefault();
            return max != null ? new SemanticNumbering(max.Major, max.Minor, Math.Max(max.Build, 0), NumberFormat) : null;
        }
    }

    /// <summary>
    /// Numbering over free-form text: IncrementPartRegex picks the part to change, incremented by ValueIncrement
    /// and wrapping between IntegerMin and IntegerMax.
    /// </summary>
    [DataContract]
    public class CustomNumberingConfig : AutoNumberingTypeConfig
    {
        [TextEditor(Label = "Default value", HelpText = "Default value to use when version is not set.")]
        [DataMember(Order = 1, Name = "DefaultCustomValue")]
        public string DefaultCustomValue { get; set; }

        [TextEditor(IsRequired = false, DefaultValue = ".*", Label = "Increment part regex", HelpText = "Regex that extracts value part to increment.")]
        [DataMember(Order = 3, Name = "IncrementPartRegex")]
        public string IncrementPartRegex { get; set; } = ".*";

        [JsonConfIntegerEditor(Label = "Increment value", IsRequired = false, DefaultValue = 1, HelpText = "Increment that will be used when calculating next value.")]
        [DataMember(Order = 4, Name = "ValueIncrement")]
        public override int ValueIncrement { get; set; } = 1;

        [JsonConfIntegerEditor(Label = "Min integer value", HelpText = "Minimum value of integer part of version. Decrementing minimum value will overflow to maximum value.", DefaultValue = 0, IsRequired = false)]
        [DataMember(Order = 5, Name = "IntegerMin")]
        public int IntegerMin { get; set; }

        [JsonConfIntegerEditor(Label = "Max integer value", HelpText = "Maximum value of integer part of version. Incrementing maximum value will overflow to minimum value.", DefaultValue = int.MaxValue, IsRequired = false)]
        [DataMember(Order = 6, Name = "IntegerMax")]
        public int IntegerMax { get; set; } = int.MaxValue;

        protected override INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop)
        {
            if (curr is CustomNumbering current)
            {
                var next = new CustomNumbering(current.ValueStr, current.NumberFormat, current.IntegerMinValue, current.IntegerMaxValue);
                next.Increment(ValueIncrement.ToString(), IncrementPartRegex);
                return next;
            }
            if (StartNumberingFrom == StartNumberingFrom.Vault && GetMaxFromVault(obj, prop) is CustomNumbering max)
            {
                max.Increment(ValueIncrement.ToString(), IncrementPartRegex);
                return max;
            }
            return new CustomNumbering(DefaultCustomValue, NumberFormat, IntegerMin, IntegerMax);
        }

        /// <summary>
        /// The largest matched part among the property values of the grouped objects, put back into the first
        /// found value; null when nothing matches.
        /// </summary>
        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var regex = new Regex(IncrementPartRegex ?? ".*");
            var values = GroupingSearchConditions(obj, prop)?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout)?
                .Where(o => o?.ID != obj?.ID || o?.Type != obj?.Type)
                .Select(o => o?.GetPropertyText(prop))
                .Where(v => !string.IsNullOrWhiteSpace(v) && regex.IsMatch(v))
                .ToList() ?? new List<string>();
            if (!values.Any())
                return null;

            var parts = values.Select(v => regex.Match(v).Value).ToList();
            var top = parts.All(p => int.TryParse(p, out _))
                ? parts.OrderByDescending(int.Parse).First()
                : parts.OrderByDescending(CustomNumbering.TryGetCharPart).ThenByDescending(CustomNumbering.TryGetDigitPart).First();
            var newVal = regex.Replace(values.First(), top);
            return string.IsNullOrWhiteSpace(newVal) ? null : new CustomNumbering(newVal, NumberFormat, IntegerMin, IntegerMax);
        }
    }
}
