/*
 * Holds the document-approval module settings as a serializable contract: a block of per-state
 * actions, plus an advanced block that the editor shows only when the sibling ConfigurationMode
 * value is Advanced. GetActions flattens every action list in that block into one list of
 * StateActionConfig. The overload filters that list by workflow state ID.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class Configuration : StateBasedModuleConfig
    {
        /// <summary>
        /// A freshly constructed instance starts with an empty actions block rather than null.
        /// </summary>
        private DocumentApprovalStateActionsConfig _actions = new DocumentApprovalStateActionsConfig();
        [JsonConfEditor(IsRequired = false, DefaultValue = null)]
        [DataMember(Name = "Actions", Order = 3)]
        public DocumentApprovalStateActionsConfig Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }

        private AdvancedConfig _advanced = new AdvancedConfig();
        [JsonConfEditor(Label = "Advanced settings", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        [DataMember(Name = "AdvancedSettings", Order = 4)]
        public AdvancedConfig Advanced
        {
            get
            {
                return _advanced;
            }
            set
            {
                _advanced = value;
            }
        }

        /// <summary>
        /// Merges the lists in a fixed order: restore from PDF, convert to PDF, watermark,
        /// signature, removal, then new-version states. It builds a new list on each call. A null
        /// Actions block or a null list contributes nothing instead of throwing.
        /// </summary>
        public override IEnumerable<StateActionConfig> GetActions()
        {
            var actions = new List<StateActionConfig>();
            actions.AddRange(Actions?.RestoreFromPDF ?? new StateActions.RestoreFromPDFStateActionConfig[0]);
            actions.AddRange(Actions?.ConvertToPDF ?? new StateActions.ConvertToPDFStateActionConfig[0]);
            actions.AddRange(Actions?.AddWatermark ?? new StateActions.AddWatermarkStateActionConfig[0]);
            actions.AddRange(Actions?.AddSignature ?? new StateActions.AddSignatureStateActionConfig[0]);
            actions.AddRange(Actions?.RemoveWatermarkAndSignature ?? new StateActions.RemoveWatermarkAndSignatureStateActionConfig[0]);
            // A null CreateNewVersion also falls back to the empty array.
            actions.AddRange(Actions?.CreateNewVersion?.States ?? new StateActions.NewVersionStateActionConfig[0]);

            return actions;
        }

        /// <summary>
        /// An action that is null or has no WorkflowState gives a null ID, which never equals an
        /// int, so it is dropped. For example, with actions on states 5, 5 and 7, stateID 5 returns
        /// the two state-5 actions in GetActions order.
        /// </summary>
        public override IEnumerable<StateActionConfig> GetActions(int stateID)
        {
            return GetActions()?.Where(a => a?.WorkflowState?.ID == stateID) ?? new StateActionConfig[0];
        }
    }
}
