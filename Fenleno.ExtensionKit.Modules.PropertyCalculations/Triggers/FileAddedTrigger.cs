/*
 * Decides whether a property calculation rule that fires on file additions applies to an object
 * version. The rule-level overload first rejects disabled rules and other trigger kinds, then asks
 * the base object trigger, and only after that looks at the detected file changes. There it needs
 * an added file whose name fits the rule's wildcards. The boolean overload accepts any
 * trigger-based rule and logs the outcome.
 */
using System.Linq;
using MFiles.VAF.Common;
using NLog;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Triggers
{
    public class FileAddedTrigger : ObjTrigger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks whether this trigger type does match the given source definition
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // Rules of any other type never match, and the type pattern also rejects a null rule.
            var res = rule is PropertyCalculationRule pchr && this.MatchesSource(pchr, source) != TriggerMatchType.None;

            Log.Debug(res
                    ? "Object {Obj}, version {ObjVer} matches {TriggerType} source conditions."
                    : "Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileAddedTrigger));

            return res;
        }

        public override TriggerMatchType MatchesSource(PropertyCalculationRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
            {
                return TriggerMatchType.None;
            }

            if (rule.Trigger != Trigger.FileAdded)
            {
                return TriggerMatchType.None;
            }

            // On success the base match type is returned unchanged, so the caller still sees how
            // the object matched. The file checks can only turn a match into None.
            var baseObjTriggerMatch = base.MatchesSource(rule, source);

            if (baseObjTriggerMatch == TriggerMatchType.None)
            {
                return TriggerMatchType.None;
            }

            var fileChanges = FileManipulationDetector.GetChanges(source);
            // A null change list and an empty one are both treated as no match.
            if (fileChanges == null || fileChanges.Count == 0)
            {
                return TriggerMatchType.None;
            }

            // If no wildcards are configured, or the list is null, a single "*" pattern is used
            // instead.
            var wildcards = rule?.FilenameWildcards?.Any() == true
                ? rule.FilenameWildcards
                : new[] { "*" };

            // Because HasFlag is used, a change carrying several action flags still counts when
            // one of them is FileAdded. The new file must be present, since its name is what gets
            // tested against the wildcards.
            if (!fileChanges.Any(c => c.Action.HasFlag(FileChangeType.FileAdded) &&
                                      c.NewFile != null &&
                                      source.FilenameMatchesWildcard(c.NewFile, wildcards)))
            {
                return TriggerMatchType.None;
            }

            return baseObjTriggerMatch;
        }
    }
}
