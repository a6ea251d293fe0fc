/*
 * Base configuration for an action tied to one workflow state. The editor requires a workflow and
 * a state, draws the state choices from the chosen Workflow member, and names each entry after its
 * WorkflowState.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    [MFWorkflow(RefMember = "Workflow")]
    [JsonConfEditor(NameMember = "WorkflowState")]
    public abstract class StateActionConfig
    {
        [DataMember(Name = "Workflow", Order = 1)]
        [JsonConfEditor(Label = "Workflow", HelpText = "Workflow filter for this action."), MFWorkflow(Required = true)]
        public MFIdentifier Workflow { get; set; }

        [DataMember(Name = "WorkflowState", Order = 2)]
        [JsonConfEditor(Label = "Workflow state", HelpText = "Workflow state filter for this action."), MFState(Required = true)]
        public MFIdentifier WorkflowState { get; set; }

        /// <summary>
        /// Kept out of serialization. Each concrete action supplies it, and StateBasedModuleConfig
        /// filters its actions by it.
        /// </summary>
        [IgnoreDataMember]
        public abstract ActionExecutionType ActionExecutionType { get; }
    }
}
