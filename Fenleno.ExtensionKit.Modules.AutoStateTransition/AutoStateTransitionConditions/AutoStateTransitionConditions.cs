/*
 * Lists the kinds of user check that can trigger an automatic state move.
 */
namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions
{
    public enum AutoStateTransitionConditions
    {
        CreatedByAssignedUser,
        LastStateChangedByAssignedUser
    }
}
