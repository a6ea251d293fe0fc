/*
 * Describes one automatic property rule as it is serialized through its data contract and edited
 * in the VAF configuration editor, on top of the inherited AutomaticPropertyRule settings. It adds
 * the value expression, a newline option and calendar settings. The ShowWhen expressions chain
 * their visibility: the calendar source appears only when ExcludeNonWorking is true, and then
 * either the alias or the inline day list appears, depending on which source is picked.
 * UpdateMetadataInFiles and the advanced settings appear only when a sibling ConfigurationMode key
 * reads 'Advanced'.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    /// <summary>
    /// NameMember points the editor at the inherited Name member, so that member's value labels
    /// each rule entry instead of a generic index.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class AutoPropertyRule : AutomaticPropertyRule
    {
        /// <summary>
        /// Update metadata in file.
        /// </summary>
        [DataMember(Order = 7, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Update metadata in file",
            HelpText = "Update metadata in file.",
            Hidden = true,
            DefaultValue = false,
            ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') }}"
        )]
        public override bool UpdateMetadataInFiles { get; set; } = false;

        /// <summary>
        /// Calculated property value as defined by the user.
        /// </summary>
        [DataMember(Order = 10, Name = "Value")]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            IsRequired = true,
            Label = "Property value",
            HelpText = "Calculated property value expression."
        )]
        public string Value { get; set; }

        /// <summary>
        /// Choose whether to replace new line characters with whitespace or not.
        /// </summary>
        [DataMember(Order = 11, Name = "ReplaceNewLines")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Replace newline characters",
            DefaultValue = false,
            HelpText = "Choose whether to replace new line characters with whitespace or not. \nBy default Regex parser does not properly extract values from multiline text properties with new line characters."
            )]
        public bool ReplaceNewLines { get; set; } = false;

        /// <summary>
        /// The serialized key ExcludeNonWorking is also the key that the ShowWhen conditions below
        /// test. Turning it on is what reveals the calendar source and, through it, the alias or
        /// the day list.
        /// </summary>
        [DataMember(Order = 12, Name = "ExcludeNonWorking")]
        [JsonConfEditor(
            Label = "Use calendar in Date functions",
            HelpText = "Exclude non working days only.\nWorks only for <<DATEADD>> and <<DATEDIFF>> macros.",
            DefaultValue = false
        )]
        public bool ExcludeNonWorking { get; set; } = false;

        /// <summary>
        /// The property is serialized as NonWorkingDaysRuleSource, and the ShowWhen expressions on
        /// CalendarAlias and NonWorkingDays test that key together with the values
        /// 'FromEnvironment' and 'FromRule'. Renaming the key or those enum values would hide both
        /// of those fields in the editor.
        /// </summary>
        [DataMember(Order = 14, Name = "NonWorkingDaysRuleSource")]
        [JsonConfEditor(
            Label = "Calendar setting source",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ExcludeNonWorking' && .value == true }"
        )]
        public SettingSource SettingSource { get; set; }

        /// <summary>
        /// Both conditions sit inside a single .parent block, so the alias shows only when
        /// ExcludeNonWorking is true and the source is FromEnvironment.
        /// </summary>
        [DataMember(Order = 15, Name = "CalendarAlias")]
        [JsonConfEditor(
            Label = "Calendar alias",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ExcludeNonWorking' && .value == true } && ._children{ .key == 'NonWorkingDaysRuleSource' && .value == 'FromEnvironment' }}"
        )]
        public string CalendarAlias { get; set; }

        /// <summary>
        /// This is the inline alternative to CalendarAlias and shows only for the FromRule source;
        /// it has no initializer, so it stays null unless the configuration supplies days.
        /// </summary>
        [DataMember(Order = 16, Name = "NonWorkingDays")]
        [JsonConfEditor(
            Label = "Calendar environment",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'ExcludeNonWorking' && .value == true } && ._children{ .key == 'NonWorkingDaysRuleSource' && .value == 'FromRule' }}"
        )]
        public IEnumerable<NonWorkingDay> NonWorkingDays { get; set; }

        /// <summary>
        /// It is optional and has no initializer, so code reading it must allow for null when the
        /// configuration omits it. It is visible only in Advanced configuration mode.
        /// </summary>
        [DataMember(Order = 17, Name = "AdvancedSettings")]
        [JsonConfEditor(
            Label = "Advanced settings",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public AdvancedModuleSettings AdvancedModuleSettings { get; set; }
    }
}
