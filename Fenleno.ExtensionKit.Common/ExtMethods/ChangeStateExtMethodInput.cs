/*
 * Works out a workflow and state pair for an object from one property value. A state lookup gives
 * the workflow that owns it, and a workflow lookup gives that workflow's first state. Anything
 * that cannot be worked out stays at -1.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Linq;
using Constants = Fenleno.ExtensionKit.Common.Constants;

namespace Fenleno.ExtensionKit.Common.ExtMethods
{
    public class ChangeStateExtMethodInput
    {
        public ObjectVersion Object { get; set; }
        /// <summary>
        /// The -1 defaults mean the value is unset, and they stay that way when the property is
        /// neither state nor workflow.
        /// </summary>
        public int Workflow { get; set; } = -1;
        public int State { get; set; } = -1;
        public ChangeStateExtMethodInput() { }
        public ChangeStateExtMethodInput(ObjVerEx obj, PropertyValue pv, Vault vault)
        {
            Object = new ObjectVersion(obj);

            // If the value, its typed value or the lookup is null, Object is still set but
            // Workflow and State stay at -1.
            Lookup ownerLookup = (Lookup) pv?.TypedValue?.GetValueAsLookup();
            if (ownerLookup == null)
                return;

            if (pv.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState)
            {
                State = ownerLookup.Item;
                ValueListItem state = vault?.ValueListItemOperations?.GetValueListItemByID((int)MFBuiltInValueList.MFBuiltInValueListWorkflowStates, State);

                if (state != null)
                {
                    Workflow = state.OwnerID;
                }
            }
            else if (pv.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow)
            {
                Workflow = ownerLookup.Item;
                
                // Takes the first state in the order GetWorkflowStates returns them. A workflow
                // with no states, or a null vault, leaves State at -1.
                State firstStateInWorkflow = vault?.WorkflowOperations?.GetWorkflowStates(Workflow, null)?.Cast<State>()?.FirstOrDefault();

                if (firstStateInWorkflow != null)
                {
                    State = firstStateInWorkflow.ID;
                }
            }
        }
    }
}
