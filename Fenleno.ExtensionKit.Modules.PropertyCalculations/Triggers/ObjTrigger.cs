using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Actions;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Utils;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    /// <summary>
    /// Base for all property-calculation triggers; subclasses add an event-specific check in front
    /// of the condition matching done here.
    /// </summary>
    public abstract class ObjTrigger : Common.Triggers.ObjTrigger, ITrigger
    {
        public override bool MatchesSource(TriggerBasedRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            // Rules of any other type never match, since only PropertyCalculationRule carries the
            // mode and object conditions used below.
            return rule is PropertyCalculationRule pcr && MatchesSource(pcr, source) != TriggerMatchType.None;
        }

        /// <summary>
        /// Mainly use for checking if a rule matches event source object
        /// </summary>
        public virtual TriggerMatchType MatchesSource(PropertyCalculationRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.None;

            // Order matters: in ParentChildren mode the parent (TriggerObj) conditions win over
            // the children conditions, so a source matching both is reported as
            // Parent.
            if (MatchesParentObjectConditions(rule, source))
                return TriggerMatchType.Parent;

            // Reached only when the source did not match the parent conditions; the source is then
            // treated as a child object.
            if (MatchesChildrenObjectConditions(rule, source))
                return TriggerMatchType.Child;

            // Checked last; it succeeds only in SingleObject mode, so it never competes with the
            // two ParentChildren results.
            if (MatchesSingleObjectConditions(rule, source)) 
                return TriggerMatchType.Single;

            return TriggerMatchType.None;
        }

        /// <summary>
        /// Mainly use for checking if there is a match for Vault App based in connected events
        /// </summary>
        public bool MatchesVaultSearch(
            PropertyCalculationRule rule,
            MFiles.VAF.Common.ObjVerEx source,
            out MFiles.VAF.Common.ObjVerEx vaultSearchResult)
        {
            return base.MatchesVaultSearch(rule, source, out vaultSearchResult);
        }

        /// <summary>
        /// True only in ParentChildren mode when the source meets the ChildrenObjects conditions.
        /// </summary>
        private bool MatchesChildrenObjectConditions(PropertyCalculationRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            return rule != null
                   && rule.Mode == Mode.ParentChildren
                   && MatchesObjConditions(rule.ChildrenObjects, source);
        }

        /// <summary>
        /// In ParentChildren mode TriggerObj describes the parent object.
        /// </summary>
        private bool MatchesParentObjectConditions(PropertyCalculationRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            return rule != null
                   && rule.Mode == Mode.ParentChildren
                   && MatchesObjConditions(rule.TriggerObj, source);
        }

        /// <summary>
        /// In SingleObject mode the same TriggerObj conditions are applied to the source itself.
        /// </summary>
        private bool MatchesSingleObjectConditions(PropertyCalculationRule rule, MFiles.VAF.Common.ObjVerEx source)
        {
            return rule != null && rule.Mode == Mode.SingleObject && MatchesObjConditions(rule.TriggerObj, source);
        }
    }
}
