using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// A state change rule which determines what document approval actions to perform.
    /// </summary>
    [DataContract]
    public class DocumentApprovalRule : StateBasedRule
    {
        /// <summary>
        /// A list of actions which will be performed.
        /// </summary>
        public override IEnumerable<Common.StateActionConfig> StateActions => DocumentStateActions;

        /// <summary>
        /// Bound to the base StateActions, so callers of the base rule see these typed actions. May
        /// be null when the list is absent from stored data, despite IsRequired.
        /// </summary>
        [DataMember(Order = 100, Name = "StateActions")]
        [JsonConfEditor(IsRequired = true, Label = "State actions", ChildName = "State action")]
        public IEnumerable<DocumentApprovalStateActionConfig> DocumentStateActions { get; set; }
    }
}
