/*
 * Works out plain integer version numbers. Next continues from a given SimpleNumbering or from the
 * highest integer stored in the vault, then adds ValueIncrement. If neither exists, it returns
 * DefaultValue without incrementing it. GetMaxFromVault reads the numbering property from the
 * latest visible version of each object found by the grouping search. It accepts both numeric
 * properties and text that parses as an integer. CalculateStaticVersion wraps StaticValue
 * directly.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.ExtensionKit.VAF.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "NumberingType")]
    public class SimpleVersioningConfig : VersioningConfig<int>
    {
        /// <summary>
        /// Shared starting value for both StaticValue and DefaultValue.
        /// </summary>
        public const int Default = 1;

        /// <summary>
        /// The value that will be used.
        /// </summary>
        [DataMember(Order = 1, Name = "StaticValue")]
        [JsonConfIntegerEditor(Label = "Static value", IsRequired = false, DefaultValue = Default, Hidden = false, HideWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")] 
        public override int StaticValue { get; set; } = Default;

        [DataMember(Order = 2, Name = "DefaultValue")]
        [JsonConfIntegerEditor(Label = "Default value", HelpText = "Default value to use when none found in vault.", IsRequired = false, DefaultValue = Default, Hidden = true, ShowWhen = ".parent{._children{.key == 'ValueType' && .value == 'Numbered' }}")]
        public int DefaultValue { get; set; } = Default;

        [DataMember(Order = 11, Name = "ValueIncrement")]
        [JsonConfIntegerEditor(Label = "Increment value", HelpText = "Increment that will be applied when calculating numbered value from max value in vault or default value.", IsRequired = false, DefaultValue = 1, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int ValueIncrement { get; set; } = 1;

        /// <summary>
        /// Always an empty string and not serialized, because plain integers use no format.
        /// </summary>
        [IgnoreDataMember]
        public override string NumberFormat { get; set; } = "";

        /// <summary>
        /// Gets the next version for the specified version source based on the provided grouped metadataCard.
        /// </summary>
        /// <param name="num"></param>
        /// <param name="obj"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public override INumbering Next(INumbering num, ObjVerEx obj, MFIdentifier prop)
        {
            // If prior version exists for this metadataCard use  
            SimpleNumbering priorVersion = num as SimpleNumbering ?? GetMaxFromVault(obj, prop) as SimpleNumbering;

            // Increment version
            if (priorVersion != null)
                priorVersion.Increment(ValueIncrement.ToString());

            // As with semantic numbering, a vault or caller value is incremented in place, while
            // the default is used as it is. For example, a vault maximum of 7 with ValueIncrement
            // 2 gives 9, and an empty vault gives DefaultValue.
            return priorVersion ?? new SimpleNumbering(DefaultValue);
        }

        public override INumbering CalculateStaticVersion()
        {
            // StaticValue is an int, so this never returns null.
            return new SimpleNumbering(StaticValue);
        }

        public override INumbering GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            MFIdentifier numberingProperty = prop;
            if (numberingProperty == null)
                return null;
            MFiles.VAF.Common.MFSearchBuilder search = this.GroupingSearchConditions(obj, numberingProperty);

            System.Collections.Generic.List<ObjVerEx> objects = search?.FindEx(MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion, false, 0, this.SearchTimeout);

            // Properties that are missing, empty, NULL or uninitialized are dropped before any
            // value is read.
            int? highestVal = objects?.Select(o => {
                // If no prop data return null
                if (o == null) return null;
                return o.GetProperty(numberingProperty);
            })
            .Where(p => p?.TypedValue != null
                && !p.TypedValue.IsEmpty()
                && !p.TypedValue.IsNULL()
                && !p.TypedValue.IsUninitialized())
            .Select(p => {
                // Numeric properties are read as a typed value. Other types fall through to text
                // parsing.
                if (NumberHelpers.IsNumeric(p))
                    return p.GetValue<int?>();
                int parsed;
                // Text such as "12" is accepted, while "abc" or "1.5" fails and gives null.
                if (int.TryParse(p.GetValueAsUnlocalizedText(), out parsed))
                    return (int?)parsed;
                // Nulls are filtered out next, so among 3, "7" and "abc" the maximum is 7.
                return (int?)null;
            })
            .Where(v => v.HasValue).Select(v => v).OrderByDescending(v => v).FirstOrDefault();

            // FirstOrDefault on an empty int? sequence gives null, meaning no usable value was
            // found.
            if (highestVal == null)
                return null;

            return new SimpleNumbering(highestVal.Value);
        }
    }
}
