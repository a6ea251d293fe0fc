/*
 * Uses a user taken from the object's version history as the user who must be assigned in the
 * current state before the move.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions
{
    public class LastStateChangedByCondition : AutoStateTransitionCondition
    {
        public LastStateChangedByCondition(Configuration config) : base(config)
        {
        }

        public override bool ExecuteAction(AutoStateTransitionRule rule, ObjVerEx objEx, int moveToState)
        {
            int userId = LastActualStateChangedBy(objEx);
            return ExecuteAutoStateTransitionAction(rule, objEx, moveToState, userId);
        }

        /// <summary>
        /// Walks History in the order it enumerates and returns the Last Modified By user ID of the
        /// first version whose lookup item is positive. Versions without the property, or with a
        /// non-positive ID, are skipped. A null object, an empty history or no match gives 0.
        /// </summary>
        public int LastActualStateChangedBy(ObjVerEx obj)
        {
            foreach (var objVerEx in obj?.History ?? new System.Collections.Generic.List<ObjVerEx>())
            {
                var lastModifiedBy = objVerEx?.GetProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);
                if (lastModifiedBy == null || !(lastModifiedBy.Value?.GetValueAsLookup()?.Item > 0))
                {
                    continue;
                }
                return lastModifiedBy.Value.GetValueAsLookup().Item;
            }
            return 0;
        }
    }
}
