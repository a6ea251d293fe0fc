/*
 * Trigger that matches an enabled rule when the base conditions hold and a file passing the rule's
 * wildcards was added, removed, updated in content or retitled between the previous and current
 * version. Like the other file triggers, it uses FileManipulationDetector, so a version with no
 * predecessor never matches. On a match it logs every non-empty change at info level.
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
    public class FileChangedTrigger : ObjTrigger
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            if (rule == null || source == null || !rule.Enabled) return false;
            if (!base.MatchesSource(rule, source)) return false;

            var changes = FileManipulationDetector.GetChanges(source);
            var wildcards = rule.FilenameWildcards;

            var match = changes.Any(c =>
            {
                if (c == null || c.Action == FileManipulationAction.None) return false;

                // Removed entries have only OldFile, so the wildcard test uses the new file when
                // there is one and the old file otherwise; a renamed file is therefore tested by
                // its new name.
                var fileForMatch = c.NewFile ?? c.OldFile;
                if (fileForMatch == null) return false;

                // Each change the detector emits carries at least one of these flags, so this only
                // rejects an action with none of the four bits set.
                var interesting =
                    (c.Action & FileManipulationAction.Added) == FileManipulationAction.Added ||
                    (c.Action & FileManipulationAction.Removed) == FileManipulationAction.Removed ||
                    (c.Action & FileManipulationAction.ContentUpdated) == FileManipulationAction.ContentUpdated ||
                    (c.Action & FileManipulationAction.RenamedOrTitleChanged) == FileManipulationAction.RenamedOrTitleChanged;

                if (!interesting) return false;

                return ObjectHelpers.FilenameMatchesWildcard(source, fileForMatch, wildcards);
            });

            if (match)
                LogChanges("FileChanged trigger", rule, source, changes);

            return match;
        }

        private static void LogChanges(string triggerName, TriggerBasedRule rule, ObjVerEx source, IList<FileChange> changes)
        {
            if (changes == null) return;

            foreach (var c in changes)
            {
                if (c == null || c.Action == FileManipulationAction.None) continue;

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
