/*
 * Decides whether a property-operations rule fires for a destroyed object. The overridden typed
 * MatchesSource requires an enabled rule and a source whose IsDestroyed flag is set before
 * deferring to the base ObjTrigger check, and the generic overload wraps it with a
 * PropertyOperationsRule cast and debug logging. MatchesDestroyedSource is a separate entry point
 * that omits the IsDestroyed test and logs only on a match.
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
    /// Defines a rule that detects when an object has been destroyed.
    /// </summary>
    public class ObjDestroyedTrigger : ObjTrigger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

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
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(ObjDestroyedTrigger));
            }
            else
            {
                Log.Debug("Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(ObjDestroyedTrigger));
            }

            return result;
        }

        /// <inheritdoc />
        public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx source)
        {
            // No rule.Trigger comparison is made; an enabled rule on a destroyed source is decided
            // by the base check alone.
            if (rule == null || !rule.Enabled || !source.IsDestroyed)
                return TriggerMatchType.DoesNotMatch;

            return base.MatchesSource(rule, source);
        }

        /// <summary>
        /// Unlike MatchesSource, this rejects a null source instead of reading its flags, and it
        /// does not require IsDestroyed.
        /// </summary>
        public TriggerMatchType MatchesDestroyedSource(PropertyOperationsRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled || source == null)
                return TriggerMatchType.DoesNotMatch;

            // Check trigger-specific conditions
            var result = base.MatchesSource(rule, source);
            if (result == TriggerMatchType.DoesNotMatch)
                return TriggerMatchType.DoesNotMatch;

            // The log message depends on the match kind: MatchesTrigger is logged as a source
            // match, any other non-DoesNotMatch value as a target match, and non-matches return
            // before anything is logged.
            Log.Trace(result == TriggerMatchType.MatchesTrigger
                    ? "Object {Obj}, version {ObjVer} matches {TriggerType} source conditions."
                    : "Object {Obj}, version {ObjVer} matches {TriggerType} target conditions.",
                source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(ObjDestroyedTrigger));

            return result;
        }
    }
}
