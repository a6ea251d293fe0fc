/*
 * Trigger that matches when an enabled rule's base conditions hold and the current version lacks a
 * file, matched by file ID, that the previous version had and whose name passes the rule's
 * wildcards.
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
    public class FileRemovedTrigger : ObjTrigger
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            if (rule == null || source == null || !rule.Enabled) return false;

            if (!base.MatchesSource(rule, source))
                return false;

            var changes = FileManipulationDetector.GetChanges(source);
            var wildcards = rule.FilenameWildcards;

            // A removal has only the old file, so the wildcard test runs against it.
            var match = changes.Any(c =>
                (c.Action & FileManipulationAction.Removed) == FileManipulationAction.Removed &&
                c.OldFile != null &&
                ObjectHelpers.FilenameMatchesWildcard(source, c.OldFile, wildcards));

            if (match)
                LogChanges("FileRemove trigger", rule, source, changes);

            return match;
        }

        /// <summary>
        /// Logs one info entry for each Removed change, including removed files that the wildcards
        /// rejected.
        /// </summary>
        private static void LogChanges(string triggerName, TriggerBasedRule rule, ObjVerEx source, IList<FileChange> changes)
        {
            if (changes == null) return;

            foreach (var c in changes)
            {
                if (c == null) continue;
                if ((c.Action & FileManipulationAction.Removed) != FileManipulationAction.Removed) continue;

                Log.Info(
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
