/*
 * Matches a source only when ObjTrigger.HasNewComment holds for the rule, then defers to the base
 * ObjTrigger check, so both must pass.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common.Triggers
{
    public class ObjOnCommentTrigger : ObjTrigger
    {
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            if (!ObjTrigger.HasNewComment(rule, source)) 
            return false;
      return base.MatchesSource(rule, source);
        }
    }
}
