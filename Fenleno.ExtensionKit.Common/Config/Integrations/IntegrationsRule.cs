/*
 * Describes the settings of an integration rule as they are edited in the M-Files configuration
 * editor and serialized as a data contract. Several settings are stored in public properties
 * ending in Config. They reach the TriggerBasedRule base through read-only overrides, which can
 * put in a fallback, as the filename wildcards do. Whether a field shows in the editor depends on
 * HideWhen and ShowWhen expressions that read sibling keys such as Trigger, ConfigurationMode,
 * TargetType and ErrorHandlingBehaviour. Those serialized names, and the enum value names compared
 * against them, must stay in step with the strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// NameMember makes the editor label each rule in a list by its Name member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class IntegrationsRule
        : TriggerBasedRule
    {
        /// <summary>
        /// Overridden to attach editor metadata. The list is hidden unless the sibling Trigger is
        /// ObjectChanged or ObjectMetadataChanged, so any other trigger hides it, and it may be
        /// null when left unset.
        /// </summary>
        [DataMember(Order = 12, Name = nameof(MonitoredProperties))]
        [JsonConfEditor(
            IsRequired = false,
            HideWhen = ".parent._children{ .key == 'Trigger' && (.value != 'ObjectChanged' && .value != 'ObjectMetadataChanged') }",
            Label = "Monitored properties",
            ChildName = "Monitored property condition",
            HelpText = "Optional filter by properties on source object whose change triggers rule execution."
        )]
        public override List<MonitoredPropertyCondition> MonitoredProperties { get; set; }

        /// <summary>
        /// Serialized under the name FilenameWildcards while the C# property carries the Config
        /// suffix, which leaves the plain name free for the resolved override below.
        /// </summary>
        [DataMember(Order = 100, Name = "FilenameWildcards")]
        [JsonConfEditor(
            Label = "Source filename wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            ChildTypeEditor = "placeholderText",
            ChildName = "Filename wildcard",
            HelpText = "Filename wildcards used to select files from object on which action will be executed."
        )]
        public IEnumerable<string> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Resolves the stored list for the base rule. Null becomes a new list holding the single
        /// wildcard "*", while a configured but empty list is passed through unchanged rather than
        /// replaced.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<string> FilenameWildcards => FilenameWildcardsConfig ??
                                                        new List<string>() { "*" };

        /// <summary>
        /// Its serialized name ErrorHandlingBehaviour is the key that the HideWhen expressions of
        /// PropertyErrorHandlingBehaviour and ErrorProperty test, so renaming it changes when those
        /// fields show. A new instance and the editor both start at Continue, and the field is
        /// shown only in Advanced configuration mode.
        /// </summary>
        [DataMember(Order = 200, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ErrorHandlingBehaviour.Continue,
            Label = "Rule error handling behaviour",
            HelpText =
                "Defines how errors in event handlers are handled: \n" +
                "- Continue: log errors and continue execution. \n" +
                "- Suspend transaction: rollback transaction and show error message.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; } =
            ErrorHandlingBehaviour.Continue;

        // backup data member because it is used in UI, when name of variable is changed is will be changed in UI
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;

        /// <summary>
        /// There is no initializer, so a new instance holds the enum's zero value while the editor
        /// proposes Stop. The field is hidden if TargetType is not MFiles, ConfigurationMode is not
        /// Advanced, or ErrorHandlingBehaviour is not Continue, so it shows only when all three
        /// match.
        /// </summary>
        [DataMember(Order = 201, Name = "PropertyErrorHandlingBehaviour")]
        [JsonConfEditor(
            Label = "Property error handling behaviour",
            IsRequired = false,
            DefaultValue = ErrorHandlingBehaviour.Stop,
            HelpText =
                "Defines how errors in setting properties are handled: \n" +
                "- Stop: if there is error in updating one property no properties will be updated. \n" +
                "- Continue: if there is error in updating one property others will be updated.",
            HideWhen =
                ".parent" +
                "{._children{.key == 'TargetType' && .value != 'MFiles' } || " +
                "._children{.key == 'ConfigurationMode' && .value != 'Advanced' } || " +
                "._children{.key == 'ErrorHandlingBehaviour' && .value != 'Continue'}}"
        )]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }

        // backup data member because it is used in UI, when name of variable is changed is will be changed in UI
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => PropertyErrorHandlingBehaviourConfig;

        /// <summary>
        /// Limited to text and multi-line text property definitions and may be left empty. It is
        /// hidden only while the sibling ErrorHandlingBehaviour is Stop, and it is virtual rather
        /// than an override, so subclasses may replace it.
        /// </summary>
        [DataMember(Order = 202, Name = "ErrorProperty")]
        [MFPropertyDef(
            Datatypes = new[] { MFilesAPI.MFDataType.MFDatatypeText, MFilesAPI.MFDataType.MFDatatypeMultiLineText },
            AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Save error to property",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ErrorHandlingBehaviour' && .value == 'Stop' }"
        )]
        public virtual MFIdentifier ErrorProperty { get; set; }

        /// <summary>
        /// Without an initializer a new instance holds the enum's zero value, while the editor
        /// proposes EventHandler and shows the field only in Advanced mode.
        /// </summary>
        [DataMember(Order = 203, Name = "ExecutionMode")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ExecutionMode.EventHandler,
            Label = "Execution mode",
            HelpText =
                "Defines when rule is executed: \n" +
                "- EventHandler: during object check in. \n" +
                "- BackgroundTransaction: in background transaction, after object has been checked in.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public ExecutionMode ExecutionModeConfig { get; set; }

        // backup data member because it is used in UI, when name of variable is changed is will be changed in UI
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionModeConfig;

        /// <summary>
        /// Always hidden in the editor and false by default, so it stays off unless the stored
        /// configuration sets it.
        /// </summary>
        [DataMember(Order = 10003, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Update metadata in file",
            HelpText = "Update metadata in file.",
            Hidden = true,
            DefaultValue = false
        )]
        public override bool UpdateMetadataInFiles { get; set; } = false;
    }
}
