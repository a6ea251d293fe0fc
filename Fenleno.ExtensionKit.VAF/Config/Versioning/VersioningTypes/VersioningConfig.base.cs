/*
 * A generic base that adds the editor settings every versioning type shares. These are a
 * Static/Numbered value-type selector, an abstract StaticValue typed by T, and the vault-search
 * settings (timeout, deleted objects, grouping). The editor shows the search settings only when
 * ValueType is Numbered. Subclasses such as CustomVersioningConfig add the type-specific fields
 * and the calculations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes
{
    [DataContract]
    [JsonConfEditor(NameMember = "ValueType")]
    public abstract class VersioningConfig<T> : VersioningConfig
    {
        protected VersioningConfig() : base()
        { }

        #region Properties

        /// <summary>
        /// Nullable, but it starts as Static, so a new config is in static mode unless the stored
        /// data says otherwise.
        /// </summary>
        [DataMember(Order = 0, Name = "ValueType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = NewNumberingValueType.Static,
            Label = "Value type",
            HelpText = "Controls how version value is calculated. \n- Static - sets static version value " +
                "\n- Numbered - searches for objects in vault containing selected property and calculates " +
                "version by incrementing largest found value.")]
        public override NewNumberingValueType? Type { get; set; } = NewNumberingValueType.Static;

        /// <summary>
        /// No DataMember here; each override carries its own serialization and editor attributes,
        /// as CustomVersioningConfig does.
        /// </summary>
        abstract public T StaticValue { get; set; }

        /// <summary>
        /// The editor limits input to 1–90 seconds, and the value goes to FindEx as the search
        /// timeout when the vault maximum is looked up.
        /// </summary>
        [DataMember(Name = "SearchTimeout", Order = 20)]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \n" +
                "This timeout is applied to search operation that retrieves max value of property from vault.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public int SearchTimeout { get; set; } = 60;

        [DataMember(Order = 21, Name = "IncludeDeleted")]
        [JsonConfEditor(
            Label = "Include deleted objects",
            DefaultValue = false,
            IsRequired = false,
            HelpText = "Include deleted objects when searching in vault.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public override bool IncludeDeleted { get; set; } = false;

        /// <summary>
        /// Null by default, meaning no grouping conditions are configured.
        /// </summary>
        [DataMember(Order = 22, Name = "GroupBy")]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Grouping",
            Label = "Grouping",
            HelpText = "Group by conditions for numbering.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Numbered' } }")]
        public override IEnumerable<Grouping> GroupBy { get; set; } = null;

        #endregion
    }
}
