/*
 * Adds no event check, so matching rests only on the inherited object conditions.
 */
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public class OnDemandTrigger : ObjTrigger
    {
    }
}
