/*
 * Matches objects against copy-properties rules on top of the common object trigger. The bool
 * overload inherited from the base delegates to the typed overload. The typed overload checks that
 * the rule is enabled before testing any conditions. An object counts as the rule's source when
 * the base class source check passes. It counts as a target only when the rule runs in
 * target-object mode and its target definition filters the object directly instead of searching
 * for targets.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.CopyProperties;
using Fenleno.ExtensionKit.VAF.Helpers;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Triggers
{
    public abstract class ObjTrigger : Fenleno.ExtensionKit.VAF.Common.Triggers.ObjTrigger, ITrigger
    {
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx obj)
        {
            // A rule that is not a CopyPropertiesRule never matches, and both Source and Target
            // results count as a match here.
            return rule is CopyPropertiesRule copyPropertiesRule &&
                   MatchesSource(copyPropertiesRule, obj) != TriggerMatchType.None;
        }

        public virtual TriggerMatchType MatchesSource(CopyPropertiesRule rule, ObjVerEx obj)
        {
            // A null or disabled rule stops here before any condition is evaluated. Source is
            // tested before Target, so an object that meets both is reported as Source.
            if (rule?.Enabled != true)
                return TriggerMatchType.None;
            if (MatchesSourceObjectConditions(rule, obj))
                return TriggerMatchType.Source;
            if (MatchesTargetObjectConditions(rule, obj))
                return TriggerMatchType.Target;
            return TriggerMatchType.None;
        }

        public bool MatchesVaultSearch(CopyPropertiesRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult)
        {
            return base.MatchesVaultSearch(rule, source, out vaultSearchResult);
        }

        private bool MatchesSourceObjectConditions(CopyPropertiesRule rule, ObjVerEx obj)
        {
            return base.MatchesSource(rule, obj);
        }

        private bool MatchesTargetObjectConditions(CopyPropertiesRule rule, ObjVerEx obj)
        {
            if (rule?.Mode == CopyPropertiesMode.ForTargetObject)
                return MatchesTargetObjectFilterConditions(rule.TargetObj, obj);

            return false;
        }

        private bool MatchesTargetObjectFilterConditions(TargetObject conditions, ObjVerEx obj)
        {
            if (obj == null)
                return false;
            // Only an explicit FindTargets of false applies the filter conditions to obj itself; a
            // null definition or FindTargets true gives no match.
            if (conditions?.FindTargets == false)
                return conditions.MatchesFilterConditions(obj);

            return false;
        }
    }
}
