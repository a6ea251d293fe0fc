/*
 * Configures a workflow state condition whose State is required and is picked in the editor from
 * states of the sibling Workflow setting, labelled as the state left.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
	[DataContract]
	public class WorkflowStateCondition : TriggerSourceObj
	{
		///<doc-ignore />
		[MFState(AllowEmpty = false)]
		[DataMember(Order = 103, Name = "State")]
		[MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'Workflow' }", Label = "Left state", HelpText = "State that object has left")]
		public override MFIdentifier State {get; set;}
	}
}
