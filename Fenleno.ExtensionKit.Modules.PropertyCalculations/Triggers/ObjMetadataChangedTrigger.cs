/*
 * Matches a property calculation rule on a metadata change. An enabled rule must pass both
 * HasAnyPropertyChanged and MatchesMonitoredProperties, in that order. After that, the inherited
 * ObjTrigger conditions choose Parent, Child or Single.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Utils;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public class ObjMetadataChangedTrigger : ObjTrigger
    {
        /// <summary>
        /// Non-calculation rules give false. Calculation rules give true unless the typed overload
        /// returns None.
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule is PropertyCalculationRule pcr)
                return MatchesSource(pcr, source) != TriggerMatchType.None;

            return false;
        }
        
        public override TriggerMatchType MatchesSource(PropertyCalculationRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.None;

            // This check runs before the monitored-property check, so MatchesMonitoredProperties
            // is only called when HasAnyPropertyChanged returns true.
            if (!HasAnyPropertyChanged(rule, source)) return TriggerMatchType.None;

            if (!MatchesMonitoredProperties(rule, source)) return TriggerMatchType.None;

            // Only when both checks pass does this reach the base, which re-checks Enabled before
            // testing object conditions.
            return base.MatchesSource(rule, source);
        }
    }
}
