/*
 * Matches a source object only when IsCreated accepts it, and then applies the base ObjTrigger
 * checks; otherwise it returns false.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  public class ObjCreatedTrigger : ObjTrigger
  {
    public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
    {
      if (!IsCreated(rule, source))
      {
        return false;
      }
      return base.MatchesSource(rule, source);
    }
  }
}
