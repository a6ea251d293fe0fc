/*
 * Declares a trigger type that adds only a parameterless constructor calling ObjTrigger's.
 */
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Triggers
{
    public class OnDemandTrigger
        : ObjTrigger
    {
        public OnDemandTrigger()
            :base()
        {
        }
    }
}
