/*
 * Decides whether an object satisfies a calculated-property rule and in which role. The rule must
 * be non-null and enabled. Its Mode then selects one object-condition set (ParentObj,
 * ChildrenObjects or SrcObj), and the source is checked against it, giving Parent, Child, Single
 * or None. Subclasses add an event check before calling down here, and the bool overload reduces
 * the result to matched or not matched.
 */
using Fenleno.ExtensionKit.VAF.Common.Triggers;
using Fenleno.ExtensionKit.VAF.Config.CalculatedProperties;
using System;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers
{
    using Config = global::Fenleno.ExtensionKit.VAF.Config;

    public abstract class ObjTrigger : Common.Triggers.ObjTrigger, ITrigger
    {
        public override bool MatchesSource(Config.Common.Rules.TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            // Rules that are not calculated-property rules never match.
            return rule is Config.CalculatedProperties.CalculatedPropertyRule calcRule && MatchesSource(calcRule, source) != TriggerMatchType.None;
        }

        /// <summary>
        /// Mode holds one value, so at most one of the three helpers below can succeed, and their
        /// order decides nothing. For example, Mode.Children with matching ChildrenObjects returns
        /// Child.
        /// </summary>
        public virtual TriggerMatchType MatchesSource(Config.CalculatedProperties.CalculatedPropertyRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule == null) { return TriggerMatchType.None; }
            if (!rule.Enabled) { return TriggerMatchType.None; }

            // Check parent object condition
            if (MatchesParentObjectConditions(rule, source))
            {
                return TriggerMatchType.Parent;
            }

            if (MatchesChildrenObjectConditions(rule, source))
            {
                return TriggerMatchType.Child;
            }

            if (MatchesSingleObjectConditions(rule, source))
            {
                return TriggerMatchType.Single;
            }

            return TriggerMatchType.None;
        }

        /// <summary>
        /// Forwards to the base vault-search check so that callers holding a calculated-property
        /// rule can call it directly.
        /// </summary>
        public bool MatchesVaultSearch(CalculatedPropertyRule rule, MFiles.VAF.Common.ObjVerEx source, out MFiles.VAF.Common.ObjVerEx vaultSearchResult)
        {
            return base.MatchesVaultSearch(rule, source, out vaultSearchResult);
        }

        private bool MatchesChildrenObjectConditions(CalculatedPropertyRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            // The null check repeats the caller's guard so the helper stays correct on its own.
            if (rule != null
                && rule.Mode == Mode.Children
                && MatchesObjConditions(rule.ChildrenObjects, source))
            {
                return true;
            }

            return false;
        }

        private bool MatchesParentObjectConditions(CalculatedPropertyRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule != null
                && rule.Mode == Mode.Parents 
                && MatchesObjConditions(rule.ParentObj, source))
            {
                return true;
            }

            return false;
        }

        private bool MatchesSingleObjectConditions(CalculatedPropertyRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule != null
                && rule.Mode == Mode.SingleObject
                && MatchesObjConditions(rule.SrcObj, source))
            {
                return true;
            }
            return false;
        }
    }
}
