/*
 * Adds no event check, so matching rests on ObjTrigger's mode conditions alone.
 */
using Fenleno.ExtensionKit.VAF.Common.Triggers;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers
{
    public class OnDemandTrigger : ObjTrigger
    {

    }
}
