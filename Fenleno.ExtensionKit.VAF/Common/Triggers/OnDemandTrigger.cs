/*
 * Adds nothing to ObjTrigger, so it matches exactly as the base trigger does.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common.Triggers
{
    public class OnDemandTrigger : ObjTrigger
    {
      
    }
}
