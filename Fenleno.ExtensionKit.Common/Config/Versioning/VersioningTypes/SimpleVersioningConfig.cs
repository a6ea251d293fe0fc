/*
 * Holds the settings for integer version numbers and turns them into SimpleNumbering values. Next
 * moves an existing SimpleNumbering on by ValueIncrement, or starts a new one at DefaultValue when
 * there is nothing to move. CalculateStaticVersion wraps StaticValue. GetMaxFromVault finds the
 * largest integer already stored in the vault. In the editor, StaticValue is hidden when a sibling
 * ValueType is 'Numbered', and DefaultValue and ValueIncrement are shown only in that case.
 */
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.VAF.Helpers.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "NumberingType")]
    public class SimpleVersioningConfig : VersioningConfig<int>
    {
        public const int Default = 1;

        private int _staticValue = 1;
        private int _defaultValue = 1;
        private int _increment = 1;

        [DataMember(Order = 1, Name = "StaticValue")]
        [JsonConfIntegerEditor(Label = "Static value",
            IsRequired = false, DefaultValue = 1,
            Hidden = false,
            HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
            )]
        public override int StaticValue { get => _staticValue; set => _staticValue = value; }

        [DataMember(Order = 2, Name = "DefaultValue")]
        [JsonConfIntegerEditor(Label="Default value",
            HelpText = "Default value to use when none found in vault.",
            IsRequired = false, DefaultValue = 1,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}"
            )]
        public int DefaultValue { get => _defaultValue; set => _defaultValue = value; }

        [DataMember(Order = 11, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label="Increment value",
            HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.",
            IsRequired = false,
            DefaultValue = 1,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
            )]
        public int ValueIncrement { get => _increment; set => _increment = value; }

        public override INumbering Next(INumbering num, ObjVerEx obj, MFIdentifier prop)
        {
            // A numbering that is null or not simple yields DefaultValue unchanged. Otherwise the
            // step is passed to SimpleNumbering as text, so a step of 5 passes "5".
            var simpleNumbering = num as SimpleNumbering;
            // The object returned is num itself, not a new one, so whatever Increment changes can
            // be seen through the caller's reference.
            simpleNumbering?.Increment(ValueIncrement.ToString());
            return simpleNumbering ?? new SimpleNumbering(DefaultValue, NumberFormat);
        }

        public override INumbering CalculateStaticVersion()
        {
            // Always returns a numbering; an int static value is never null and falls back to 1.
            return new SimpleNumbering(StaticValue, NumberFormat);
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            // When GroupingSearchConditions gives null, the whole chain gives null and the method
            // returns null.
            var foundObjects = GroupingSearchConditions(obj, prop)?.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout);

            // Numeric properties are read through their unlocalized text, and text that does not
            // parse is dropped. For example, stored values 3, empty and 7 become 3 and 7 after the
            // filters, and 7 is chosen. When no value is left, FirstOrDefault on int? gives null.
            var maxValue = foundObjects?.Select(o => o?.GetProperty(prop))
                .Where(p => p?.TypedValue != null && !p.TypedValue.IsEmpty() && !p.TypedValue.IsNULL() &&!p.TypedValue.IsUninitialized())
                .Select(p => p.IsNumeric() ? (int.TryParse(p.GetValueAsUnlocalizedText(), out var n) ? n : (int?)null) : p.GetValue<int?>()).Where(v => v.HasValue)
                .OrderByDescending(v => v).FirstOrDefault();
            // Null when nothing could be read, which lets the caller choose the default instead.
            return maxValue != null ? new SimpleNumbering(maxValue.Value, NumberFormat) : null;
        }
    }
}
