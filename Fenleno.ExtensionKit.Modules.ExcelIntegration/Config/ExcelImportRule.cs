/*
 * Configuration for a trigger-based rule that imports data from Excel files attached to a vault
 * object into the vault. The class is serialized through DataContract and edited through
 * JsonConfEditor attributes. Several settings are stored in serialized "Config" properties and
 * exposed to the base rule through read-only overrides.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Extensibility;
using Fenleno.ExtensionKit.Common.Config.ExcelIntegration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config
{
    /// <summary>
    /// The editor labels each rule entry with its Name member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class ExcelImportRule : TriggerBasedRule
    {
        /// <summary>
        /// Read through FilenameWildcards, which substitutes a match-all pattern when this is null.
        /// </summary>
        [DataMember(Order = 11, Name = "FilenameWildcards", IsRequired = true)]
        [JsonConfEditor(Label = "Source filename wildcards",
          ClearOnCopy = false,
          IsRequired = false,
          ChildTypeEditor = "placeholderText",
          ChildName = "Filename wildcard",
          HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// The editor hides this list unless the sibling Trigger value is ObjectChanged.
        /// </summary>
        [DataMember(Order = 12, Name = "MonitoredProperties")]
        [JsonConfEditor(IsRequired = false,
          HideWhen = ".parent._children{ .key == 'Trigger' && .value != 'ObjectChanged' }",
          Label = "Monitored properties",
          ChildName = "Monitored property condition",
          HelpText = "Optional filter by properties on source object whose change triggers rule execution.")]
        public override List<MonitoredPropertyCondition> MonitoredProperties { get; set; }

        /// <summary>
        /// The mapping actions that carry data from the Excel source into the vault.
        /// </summary>
        [DataMember(Order = 101, Name = "ExcelActions")]
        [JsonConfEditor(IsRequired = true, ChildName = "Excel action",
          Label = "Excel actions",
          HelpText = "Mapping actions from excel source file to vault.")]
        public IEnumerable<ExcelActionRule> ExcelActions { get; set; }

        /// <summary>
        /// Defaults to Stop. It is hidden unless the sibling ConfigurationMode is Advanced.
        /// </summary>
        [DataMember(Order = 101, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop, Label = "Error handling behaviour",
          HelpText = "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.",
          Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; } = ErrorHandlingBehaviour.Stop;

        /// <summary>
        /// Marked IgnoreDataMember so the base rule reads the stored setting without it being
        /// serialized a second time.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;

        /// <summary>
        /// Defaults to EventHandler, with the same Advanced-only visibility as the error handling
        /// setting.
        /// </summary>
        [DataMember(Order = 102, Name = "ExecutionMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ExecutionMode.EventHandler, Label = "Execution mode",
          HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.",
          Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ExecutionMode ExecutionModeConfig { get; set; } = ExecutionMode.EventHandler;

        [IgnoreDataMember] public override ExecutionMode ExecutionMode => ExecutionModeConfig;

        /// <summary>
        /// Hidden from the editor and false unless set explicitly.
        /// </summary>
        [DataMember(Order = 10003, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get; set; } = false;

        /// <summary>
        /// A null config yields {"*"}. An empty list is not null, so it is returned unchanged
        /// rather than replaced.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<string> FilenameWildcards {
            get
            {
                return FilenameWildcardsConfig ?? new List<string> { "*" };
            }
        }
    }

    /// <summary>
    /// Serializable container for ExcelImportRule entries. All of its behaviour comes from
    /// RuleGroup.
    /// </summary>
    [DataContract]
    public class ExcelImportRuleGroup : RuleGroup<ExcelImportRule>
    {
    }
}
