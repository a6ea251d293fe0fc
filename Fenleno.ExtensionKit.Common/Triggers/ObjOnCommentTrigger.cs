/*
 * Matches a source object only when HasNewComment accepts it, and then applies the base ObjTrigger
 * checks; otherwise it returns false.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  public class ObjOnCommentTrigger : ObjTrigger
  {
    public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
    {
      if (!HasNewComment(rule, source))
      {
        return false;
      }
      return base.MatchesSource(rule, source);
    }
  }
}
