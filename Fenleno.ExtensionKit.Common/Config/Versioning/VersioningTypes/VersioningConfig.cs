/*
 * Defines the abstract base for versioning value configurations in two layers. The non-generic
 * layer declares the value-type selector and the calculation entry points, so callers can use any
 * versioning config without knowing its value type. The generic layer, typed by the static value,
 * adds the serialized editor settings for the Static/Numbered choice, the search timeout, the
 * inclusion of deleted objects and grouping. Concrete subclasses supply StaticValue with its own
 * editor and implement the calculations.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Numbering;

namespace Fenleno.ExtensionKit.Common.Config.Versioning.VersioningTypes
{
    public abstract class VersioningConfig : NumberingConfig
    {
        /// <summary>
        /// Nullable, so a configuration may carry no value type at all.
        /// </summary>
        public abstract NewNumberingValueType? Type { get; set; }
        public abstract INumbering CalculateStaticVersion();
        /// <summary>
        /// curr is the value to advance, typically the maximum found in the vault. The object and
        /// property identify what is being numbered.
        /// </summary>
        public abstract INumbering Next(INumbering curr, ObjVerEx obj, MFIdentifier prop);
    }


    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public abstract class VersioningConfig<T> : VersioningConfig
    {
        /// <summary>
        /// Serialized as ValueType. The ShowWhen and HideWhen conditions on sibling members compare
        /// this key with "Numbered". Its default is Static.
        /// </summary>
        [DataMember(Order = 0, Name = "ValueType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = NewNumberingValueType.Static,
            Label = "Value type",
            HelpText = "Controls how version value is calculated. \n- Static - sets static version value \n- Numbered - searches for objects in vault containing selected property and calculates version by incrementing largest found value."
        )]
        public override NewNumberingValueType? Type { get; set; } = NewNumberingValueType.Static;

        /// <summary>
        /// Abstract, with no DataMember, so each subclass declares its own serialized name, editor
        /// and format for the static value.
        /// </summary>
        public abstract T StaticValue { get; set; }

        /// <summary>
        /// The editor limits the value to between 1 and 90, with 60 as the default. The two-part
        /// config passes it to its vault search as the timeout.
        /// </summary>
        [DataMember(Order = 20, Name = nameof(SearchTimeout))]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to search operation that retrieves max value of property from vault.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
        )]
        public int SearchTimeout { get; set; } = 60;

        [DataMember(Order = 21, Name = nameof(IncludeDeleted))]
        [JsonConfEditor(
            Label = "Include deleted objects",
            DefaultValue = false,
            IsRequired = false,
            HelpText = "Include deleted objects when searching in vault.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
        )]
        public override bool IncludeDeleted { get; set; } = false;

        /// <summary>
        /// Has no initializer, so it is null unless grouping is configured. Each entry is edited as
        /// a child named Grouping.
        /// </summary>
        [DataMember(Order = 22, Name = nameof(GroupBy))]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = nameof(Grouping),
            Label = "Grouping",
            HelpText = "Group by conditions for numbering.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }"
        )]
        public override System.Collections.Generic.IEnumerable<Grouping> GroupBy { get; set; }
    }

}
