/*
 * Works out a target workflow and state from a State or a Workflow property value, filling in the
 * missing one from the vault. Each of the two stays -1 when it can't be found.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class ChangeStateExtMethodInput
    {
        public ObjectVersion Object { get; set; }
        public int Workflow { get; set; } = -1;
        public int State { get; set; } = -1;

        public ChangeStateExtMethodInput()
        {

        }
        public ChangeStateExtMethodInput(ObjVerEx obj, PropertyValue pv, Vault vault)
        {
            Object = new ObjectVersion(obj);

            var lookup = pv?.TypedValue?.GetValueAsLookup();
            // A null value, or one with no lookup, leaves Workflow and State at -1, so only Object
            // is set.
            if (lookup == null) return;

            // For example, a State value of 105 whose owning workflow is 101 gives State 105 and
            // Workflow 101. Any other property definition leaves both at -1.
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
                // The first state the vault returns for the workflow becomes State. A workflow
                // with no states keeps State at -1.
                var firstState = vault?.WorkflowOperations?
                    .GetWorkflowStates(Workflow)?
                    .Cast<State>()?
                    .FirstOrDefault();
                if (firstState != null)
                {
                    State = firstState.ID;
                }
            }
        }
    }
}
