/*
 * Decides whether a property-operations rule fires because a file was removed from an object
 * version. The generic MatchesSource overload narrows any TriggerBasedRule to
 * PropertyOperationsRule and logs the outcome. The typed overload rejects disabled rules and rules
 * whose Trigger is not FileRemoved, defers to the base ObjTrigger check, then asks
 * FileManipulationDetector for the version's file changes. It looks for a deleted file whose name
 * fits the rule's wildcards.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using NLog;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.VAF.Helpers.Extensions;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
    /// <summary>
    /// Trigger that detects when a file is removed from a document's files list.
    /// </summary>
    public class FileRemovedTrigger : ObjTrigger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any typed result other than DoesNotMatch counts as a match; a rule of another type gives
        /// false without being evaluated, and the outcome is still logged.
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // Convert to property operations rule type
            var config = rule as PropertyOperationsRule;

            bool result = config != null &&
                         MatchesSource(config, source) != TriggerMatchType.DoesNotMatch;

            if (result)
            {
                Log.Debug("Object {Obj}, version {ObjVer} matches {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileRemovedTrigger));
            }
            else
            {
                Log.Debug("Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileRemovedTrigger));
            }

            return result;
        }

        public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.DoesNotMatch;

            if (rule.Trigger != Trigger.FileRemoved)
                return TriggerMatchType.DoesNotMatch;

            var baseResult = base.MatchesSource(rule, source);
            if (baseResult == TriggerMatchType.DoesNotMatch)
                return TriggerMatchType.DoesNotMatch;

            var fileChanges = FileManipulationDetector.GetChanges(source);
            if (fileChanges == null || fileChanges.Count == 0)
                return TriggerMatchType.DoesNotMatch;

            // The Delete flag is masked, so combined flags still count. The name is taken from
            // OldFile, the only side that describes the removed file; entries with a null OldFile
            // are skipped.
            var triggerWildcards = GetWildcards(rule);

            // Check for deletions matching wildcards
            bool hasMatchingDeletion = fileChanges.Any(c =>
                (c.Action & FileChangeAction.Delete) == FileChangeAction.Delete &&
                c.OldFile != null &&
                source.FilenameMatchesWildcard(c.OldFile, triggerWildcards));

            // The base result passes through unchanged, keeping whichever match kind the base
            // check reported.
            return hasMatchingDeletion ? baseResult : TriggerMatchType.DoesNotMatch;
        }

        /// <summary>
        /// A null rule, a null list or an empty list yields the single pattern "*", matching any
        /// removed file.
        /// </summary>
        private static IEnumerable<string> GetWildcards(PropertyOperationsRule rule)
        {
            return rule?.FilenameWildcardsConfig?.Any() != true
                ? new[] { "*" }
                : rule.FilenameWildcardsConfig;
        }
    }
}
