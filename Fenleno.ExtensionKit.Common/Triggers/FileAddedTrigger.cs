/*
 * Trigger that matches when a rule is enabled, the base object conditions hold, and the new
 * version added at least one file whose name passes the rule's filename wildcards. The added files
 * come from FileManipulationDetector, so the first version of an object, which has no previous
 * version, never matches.
 */
using MFiles.VAF.Common;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Triggers
{
    public class FileAddedTrigger : ObjTrigger
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // Cheap null and enabled checks run before the base conditions and the file
            // comparison.
            if (rule == null || source == null || !rule.Enabled) return false;

            if (!base.MatchesSource(rule, source))
                return false;

            var changes = FileManipulationDetector.GetChanges(source);
            var wildcards = rule.FilenameWildcards;

            var match = changes.Any(c =>
                (c.Action & FileManipulationAction.Added) == FileManipulationAction.Added &&
                c.NewFile != null &&
                ObjectHelpers.FilenameMatchesWildcard(source, c.NewFile, wildcards));

            if (match)
                LogChanges("FileAdd trigger", rule, source, changes);

            return match;
        }

        /// <summary>
        /// Writes one debug entry for each change carrying the Added flag, whether or not that file
        /// matched the wildcards.
        /// </summary>
        private static void LogChanges(string triggerName, TriggerBasedRule rule, ObjVerEx source, IList<FileChange> changes)
        {
            if (changes == null) return;

            foreach (var c in changes)
            {
                if (c == null) continue;
                if ((c.Action & FileManipulationAction.Added) != FileManipulationAction.Added) continue;

                Log.Debug(
                    "{Trigger} matched. Rule='{Rule}'. Obj={Obj} Ver={Ver} Action={Action}",
                    triggerName,
                    rule?.Name,
                    source.TryGetObjIDString(),
                    source.TryGetObjVerString(),
                    c.Action
                );
            }
        }
    }
}
