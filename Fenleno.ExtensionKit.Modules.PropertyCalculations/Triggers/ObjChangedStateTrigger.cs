/*
 * Matches a property calculation rule against an object whose workflow state changed. A rule
 * passes only if it is enabled, HasChangedState accepts it, and the inherited ObjTrigger check
 * then finds a parent, child or single-object match.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Triggers;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Utils;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public class ObjChangedStateTrigger : ObjTrigger
    {
        /// <summary>
        /// Any rule that is not a PropertyCalculationRule never matches. A calculation rule matches
        /// when the typed overload returns anything except None.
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

            // The state check runs before the object conditions, so an object without a state
            // change returns None without evaluating them.
            if (!HasChangedState(rule, obj))
                return TriggerMatchType.None;

            return base.MatchesSource(rule, obj);
        }
    }
}
