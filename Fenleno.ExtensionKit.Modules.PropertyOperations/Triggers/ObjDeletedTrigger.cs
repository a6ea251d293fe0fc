/*
 * Decides whether a property-operations rule fires because an object is marked as deleted. The
 * generic overload narrows the rule to PropertyOperationsRule and logs the result. The typed
 * overload requires an enabled rule and a source whose IsDeleted flag is set, then leaves the
 * decision to the base ObjTrigger check.
 */
using MFiles.VAF.Common;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
    /// <summary>
    /// Defines a rule that detects when an object has been marked as deleted.
    /// </summary>
    public class ObjDeletedTrigger : ObjTrigger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A rule that is not a PropertyOperationsRule leaves result false, and the non-match is
        /// still logged.
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // Convert to property operations rule type
            var config = rule as PropertyOperationsRule;

            bool result = false;
            if (config != null)
                result = MatchesSource(config, source) != TriggerMatchType.DoesNotMatch;

            if (result)
            {
                Log.Debug("Object {Obj}, version {ObjVer} matches {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(ObjDeletedTrigger));
            }
            else
            {
                Log.Debug("Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(ObjDeletedTrigger));
            }

            return result;
        }

        /// <inheritdoc />
        public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx source)
        {
            // The typed overload checks only Enabled and the deleted flag; the rule's Trigger
            // value is not compared here.
            if (rule == null || !rule.Enabled || !source.IsDeleted)
                return TriggerMatchType.DoesNotMatch;

            return base.MatchesSource(rule, source);
        }
    }
}
