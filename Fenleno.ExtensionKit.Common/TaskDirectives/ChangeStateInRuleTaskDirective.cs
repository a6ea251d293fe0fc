/*
 * Serializable task directive asking for an object's workflow state to change on behalf of a named
 * rule in a module. It carries the source object as a string, the module key, the rule name, and
 * workflow and state IDs, where -1 means not set. One constructor takes the IDs directly. The
 * other derives them from a state or workflow property value and looks up the missing half in the
 * vault.
 */
using MFiles.VAF.AppTasks;
using MFilesAPI;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class ChangeStateInRuleTaskDirective : TaskDirective
    {

        private string _sourceObjIdString;

        [DataMember]
        public string SourceObjIDString
        {
            get
            {
                return _sourceObjIdString;
            }

            set
            {
                _sourceObjIdString = value;
            }
        }

        private string _moduleKey;

        [DataMember]
        public string ModuleKey
        {
            get
            {
                return _moduleKey;
            }

            set
            {
                _moduleKey = value;
            }
        }

        private string _ruleName;

        [DataMember]
        public string RuleName
        {
            get
            {
                return _ruleName;
            }

            set
            {
                _ruleName = value;
            }
        }

        /// <summary>
        /// The default of -1 marks that no workflow is set. It remains when the property-value
        /// constructor cannot resolve a workflow.
        /// </summary>
        private int _workflow = -1;

        [DataMember]
        public int Workflow
        {
            get
            {
                return _workflow;
            }

            set
            {
                _workflow = value;
            }
        }

        private int _state = -1;

        [DataMember]
        public int State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
            }
        }

        public ChangeStateInRuleTaskDirective()
        {

        }

        public ChangeStateInRuleTaskDirective(ObjID source, int workflow, int state, string moduleKey, string ruleName)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            SourceObjIDString = source.TryGetObjIDString();
            Workflow = workflow;
            State = state;
            ModuleKey = moduleKey;
            RuleName = ruleName;
        }

        public ChangeStateInRuleTaskDirective(ObjID source, PropertyValue pv, Vault vault, string moduleKey, string ruleName)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            SourceObjIDString = source.TryGetObjIDString();
            ModuleKey = moduleKey;
            RuleName = ruleName;

            // Try to fetch state and workflow from the PropertyValue
            var lookup = pv?.TypedValue?.GetValueAsLookup();
            // A missing property value, typed value or lookup leaves both Workflow and State at
            // -1.
            if (lookup == null)
            {
                return;
            }

            // Given the state property with, for example, state 105, State becomes 105 and the
            // owner ID of that state's value-list item becomes Workflow. With no vault or no item
            // found, Workflow stays -1.
            if (pv.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState)
            {
                State = lookup.Item;
                var vli = vault?.ValueListItemOperations?.GetValueListItemByID((int)MFBuiltInValueList.MFBuiltInValueListStates, State);
                if (vli != null)
                {
                    Workflow = vli.OwnerID;
                }
            }
            else if (pv.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow)
            {
                Workflow = lookup.Item;
                // Given the workflow property, State becomes the first state the vault returns for
                // that workflow, or stays -1 if none is returned. Any other property definition
                // sets neither ID.
                var state = vault?.WorkflowOperations?.GetWorkflowStates(Workflow)?.Cast<MFilesAPI.State>()?.FirstOrDefault();
                if (state != null)
                {
                    State = state.ID;
                }
            }
        }
    }
}
