/*
 * Pairs one workflow with the state transitions allowed to run automatically within it. A rule
 * holds a list of these pairs, and the editor shows them only when the rule runs in
 * SelectedWorkflows. Both selections may be left empty, and the transition list starts as an empty
 * list rather than null.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules
{
    [DataContract]
    [MFWorkflow(RefMember = nameof(Workflow))]
    [JsonConfEditor(NameMember = "ObjType")]
    public class WfAutoStateTransitions
    {
        [DataMember(Name = "Workflow", Order = 100)]
        [MFWorkflow(AllowEmpty = true)]
        [JsonConfEditor(Label = "Workflows")]
        public MFIdentifier Workflow { get; set; }

        [DataMember(Name = "AutoStateTransitions", Order = 101)]
        [MFStateTransition(AllowEmpty = true)]
        [JsonConfEditor(Label = "Auto state transitions", HelpText = "Automatic state transitions." +
                "\nSelect allowed automatic state transitions.")]

        public IEnumerable<MFIdentifier> AutomaticStateTransitions { get; set; } = new List<MFIdentifier>();
    }
}
