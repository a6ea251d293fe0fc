/*
 * Matches a source object through two gates, HasAnyPropertyChanged and then
 * MatchesMonitoredProperties. It applies the base ObjTrigger checks only when both pass; otherwise
 * it returns false.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
  public class ObjMetadataChangedTrigger : ObjTrigger
  {
    public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
    {

      if (!HasAnyPropertyChanged(rule, source))
      {
        return false;
      }

      if (MatchesMonitoredProperties(rule, source))
      {
        return base.MatchesSource(rule, source);
      }

      return false;
    }
  }
}
