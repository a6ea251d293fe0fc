/*
 * Internal trigger that matches a source object only when HasLeftState accepts it. It then applies
 * the base ObjTrigger checks; otherwise it returns false.
 */
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Utility;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  internal class ObjLeftStateTrigger : ObjTrigger
  {
    public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
    {

      if (!HasLeftState(rule, source))
      {
        return false;
      }

      return base.MatchesSource(rule, source);
    }
  }
}
