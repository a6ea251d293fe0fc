/*
 * Uses the object's creator as the user who must be assigned in the current state before the
 * object moves to moveToState.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions
{
  public class CreatedByCondition : AutoStateTransitionCondition
  {
    public CreatedByCondition(Configuration config) : base(config)
    {
    }

    public override bool ExecuteAction(AutoStateTransitionRule rule, ObjVerEx objEx, int moveToState)
    {
      // Reads the Created By lookup's item ID as the user ID.
      int userId = objEx.GetProperty((MFBuiltInPropertyDef.MFBuiltInPropertyDefCreatedBy)).Value.GetValueAsLookup().Item;
      return ExecuteAutoStateTransitionAction(rule, objEx, moveToState, userId);
    }
  }
}
