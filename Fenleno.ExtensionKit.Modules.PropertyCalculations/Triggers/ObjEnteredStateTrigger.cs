/*
 * Matches a property calculation rule when its object has entered a state. An enabled rule must
 * pass HasEnteredState, and then the inherited ObjTrigger object conditions decide the match type.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Utils;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public class ObjEnteredStateTrigger : ObjTrigger
    {
        /// <summary>
        /// Other rule types never match. For calculation rules, every result except None counts as
        /// a match.
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule is PropertyCalculationRule pcr)
                return MatchesSource(pcr, source) != TriggerMatchType.None;

            return false;
        }
        
        public override TriggerMatchType MatchesSource(PropertyCalculationRule rule, MFiles.VAF.Common.ObjVerEx obj)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.None;

            // The entry check runs before the object conditions, so an object that entered no
            // state gives None without those conditions being tested.
            if (!HasEnteredState(rule, obj))
                return TriggerMatchType.None;

            // In SingleObject mode only a Single result is possible. In ParentChildren mode the
            // result is Parent, Child or None.
            return base.MatchesSource(rule, obj);
        }
    }
}
