/*
 * Defines a state-based rule whose actions are document processing actions and whose execution
 * mode is limited to background options, stored separately and converted for the base class.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class DocumentProcessingRule : StateBasedRule
    {
        /// <summary>
        /// Exposes the typed action list through the base property; it returns null while
        /// DocumentStateActions is unset.
        /// </summary>
        public override IEnumerable<StateActionConfig> StateActions { get => DocumentStateActions; }

        /// <summary>
        /// Serialized under "StateActions", the same name the base property suggests, so stored
        /// rules keep that key.
        /// </summary>
        [DataMember(Order = 100, Name = "StateActions")]
        [JsonConfEditor(IsRequired = true, Label = "State actions", ChildName = "State action")]
        public IEnumerable<DocumentProcessingStateActionConfig> DocumentStateActions { get; set; } = null;

        /// <summary>
        /// Order 9999 places this last; it appears only when ConfigurationMode is 'Advanced'.
        /// </summary>
        [DataMember(Order = 9999, Name = "ExecutionMode")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ExecutionMode.BackgroundTransaction,
            Label = "Execution mode",
            HelpText = "Defines when rule is executed: \n- Background: in background, with no transaction. \n- BackgroundTransaction: in background transaction.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public BackgroundExecutionMode ExecutionModeConfig { get; set; } = BackgroundExecutionMode.BackgroundTransaction;

        /// <summary>
        /// IgnoreDataMember keeps the derived value out of serialized data; it is recomputed from
        /// ExecutionModeConfig on each read.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode { get => ExecutionModeConfig.ToExecutionMode(); }

    }
}
