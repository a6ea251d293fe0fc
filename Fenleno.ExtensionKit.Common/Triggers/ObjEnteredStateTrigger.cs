/*
 * Matches a source object only when HasEnteredState accepts it, and then applies the base
 * ObjTrigger checks; otherwise it returns false.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  public class ObjEnteredStateTrigger : ObjTrigger
  {
    public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
    {

      if (!HasEnteredState(rule, source))
      {
        return false;
      }

      return base.MatchesSource(rule, source);
    }
  }
}
