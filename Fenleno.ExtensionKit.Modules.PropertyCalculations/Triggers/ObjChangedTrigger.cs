/*
 * Matches a property calculation rule when the rule is enabled, the object passes
 * MatchesMonitoredProperties, and the inherited ObjTrigger conditions then give a Parent, Child or
 * Single result. A failing step returns None at once, and later steps are not evaluated.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Utils;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public class ObjChangedTrigger : ObjTrigger
    {
        /// <summary>
        /// The boolean form collapses the typed result: Parent, Child and Single all become true,
        /// and None becomes false.
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            if (rule is PropertyCalculationRule pcr)
                return MatchesSource(pcr, source) != TriggerMatchType.None;

            return false;
        }
        
        public override TriggerMatchType MatchesSource(PropertyCalculationRule rule, ObjVerEx obj)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.None;

            // No separate has-anything-changed check comes first here. ObjMetadataChangedTrigger
            // adds that check before this same call.
            if (!MatchesMonitoredProperties(rule, obj)) 
                return TriggerMatchType.None;

            return base.MatchesSource(rule, obj);
        }
    }
}
