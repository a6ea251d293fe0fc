/*
 * Matches an enabled calculated-property rule only when IsEnteredState holds for the object. The
 * base ObjTrigger then maps the rule's mode to a Parent, Child or Single match, or to None.
 */
using Fenleno.ExtensionKit.VAF.Common.Triggers;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers
{
    using Config = global::Fenleno.ExtensionKit.VAF.Config;

    public class ObjEnteredStateTrigger : ObjTrigger
    {
        public override bool MatchesSource(Config.Common.Rules.TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            return rule is Config.CalculatedProperties.CalculatedPropertyRule calcRule && MatchesSource(calcRule, source) != TriggerMatchType.None;
        }

        public override TriggerMatchType MatchesSource(Config.CalculatedProperties.CalculatedPropertyRule rule, MFiles.VAF.Common.ObjVerEx obj)
        {
            if (rule is null || !rule.Enabled) { return TriggerMatchType.None; }
            // The state check runs first, so the mode conditions are evaluated only for objects
            // that pass it.
            if (IsEnteredState(rule, obj) == false) { return TriggerMatchType.None; }
            return base.MatchesSource(rule, obj);
        }
    }
}
