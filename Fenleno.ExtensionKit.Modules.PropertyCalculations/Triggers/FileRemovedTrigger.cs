/*
 * Decides whether a property calculation rule that fires on file removals applies to an object
 * version. The typed overload runs its checks in a fixed order: the rule must be enabled and set
 * to FileRemoved, the base object trigger must match, and at least one detected change must be a
 * removal of a file whose name fits the rule's wildcards. The boolean overload wraps this for any
 * trigger-based rule and logs the result at debug level.
 */
using System.Collections.Generic;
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
    public class FileRemovedTrigger : ObjTrigger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks whether this trigger type does match the given source definition
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // Only property calculation rules are evaluated; any other rule type, or null, gives
            // false.
            var res = rule is PropertyCalculationRule pchr && this.MatchesSource(pchr, source) != TriggerMatchType.None;

            Log.Debug(res
                    ? "Object {Obj}, version {ObjVer} matches {TriggerType} source conditions."
                    : "Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileRemovedTrigger));

            return res;
        }

        public override TriggerMatchType MatchesSource(PropertyCalculationRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
            {
                return TriggerMatchType.None;
            }

            if (rule.Trigger != Trigger.FileRemoved)
            {
                return TriggerMatchType.None;
            }

            // The base match type is passed through unchanged when the file checks succeed.
            var baseObjTriggerMatch = base.MatchesSource(rule, source);

            if (baseObjTriggerMatch == TriggerMatchType.None)
            {
                return TriggerMatchType.None;
            }

            IList<FileChange> fileChanges = FileManipulationDetector.GetChanges(source);
            // A null or empty change list means no file was removed, so the rule does not match.
            if (fileChanges == null || fileChanges.Count == 0)
            {
                return TriggerMatchType.None;
            }

            var wildcards = GetWildcards(rule);

            // A removal is judged by the old file's name. Changes flagged FileRemoved but lacking
            // an old file are skipped.
            if (!fileChanges.Any(c => c.Action.HasFlag(FileChangeType.FileRemoved) &&
                                      c.OldFile != null &&
                                      source.FilenameMatchesWildcard(c.OldFile, wildcards)))
            {
                return TriggerMatchType.None;
            }

            return baseObjTriggerMatch;
        }

        /// <summary>
        /// Returns the configured wildcards, or a single "*" pattern when the rule has none.
        /// </summary>
        private static IEnumerable<string> GetWildcards(PropertyCalculationRule rule)
        {
            return rule?.FilenameWildcards?.Any() == true
                ? rule.FilenameWildcards
                : new[] { "*" };
        }
    }
}
