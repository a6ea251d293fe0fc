/*
 * Describes one archiving rule as a data contract edited through the M-Files configuration editor.
 * The action type picks which of the Compress or Decompress sub-configurations the editor shows.
 * Two advanced settings feed the base rule's error handling and execution mode through read-only
 * overrides. The ShowWhen expressions match the serialized DataMember names, not the property
 * names, so renaming a Name value stops the dependent fields from appearing.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Compress;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class ArchivingRule : TriggerBasedRule
    {
        /// <summary>
        /// Serialized as ArchivingActionType. The Compress and Decompress ShowWhen expressions
        /// below compare that key against the enum value names.
        /// </summary>
        [DataMember(Order = 20, Name = "ArchivingActionType")]
        [JsonConfEditor(IsRequired = true, Label = "Action type", HelpText = "Type of action to execute.\n Compress - Compress the specified items to given format. \nDecompress - Extracts the specified item.")]
        public ArchivingActionType Type { get; set; }

        [DataMember(Order = 21, Name = "Compress")]
        [JsonConfEditor(IsRequired = false, Label = "Compress", Hidden = true, ShowWhen = ".parent._children{.key == 'ArchivingActionType' && .value == 'Compress' }", HelpText = "Configuration settings for compressing files.")]
        public CompressActionConfig CompressActionConfig { get; set; }

        [DataMember(Order = 22, Name = "Decompress")]
        [JsonConfEditor(IsRequired = false, Label = "Decompress", Hidden = true, ShowWhen = ".parent._children{.key == 'ArchivingActionType' && .value == 'Decompress' }", HelpText = "Configuration settings for decompressing files.")]
        public DecompressActionConfig DecompressActionConfig { get; set; }

        /// <summary>
        /// Shares Order 999 with ExecutionModeConfig and is visible only when ConfigurationMode is
        /// Advanced; the editor default is Continue.
        /// </summary>
        [DataMember(Order = 999, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Continue, Label = "Rule error handling behaviour",
            HelpText = "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.", 
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; }

        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;

        /// <summary>
        /// Property-level error handling is fixed to Continue and cannot be changed from
        /// configuration.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviour.Continue;

        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionModeConfig;

        /// <summary>
        /// Shown only in Advanced mode and when Trigger is not ButtonClick. The initializer gives
        /// BackgroundTransaction to instances built through the constructor, matching the editor
        /// default.
        /// </summary>
        [DataMember(Order = 999, Name = "ExecutionMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ExecutionMode.BackgroundTransaction, Label = "Execution mode",
            HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.", Hidden = true,
                ShowWhen = ".parent{._children{.key == 'ConfigurationMode' && .value == 'Advanced' } && ._children{.key == 'Trigger' && .value != 'ButtonClick' } }")]
        public ExecutionMode ExecutionModeConfig { get; set; } = ExecutionMode.BackgroundTransaction;
    }
}
