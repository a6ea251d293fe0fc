/*
 * Decides whether a property-operations rule fires because a file in an object version was
 * modified or renamed. The generic MatchesSource overload narrows any TriggerBasedRule to
 * PropertyOperationsRule and logs the outcome. The typed overload rejects disabled rules and rules
 * whose Trigger is not FileChanged, defers to the base ObjTrigger check, then asks
 * FileManipulationDetector for the version's file changes. It looks for a modified or renamed file
 * whose name fits the rule's wildcards.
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
    /// Trigger that detects when a file is changed in a document's files list.
    /// </summary>
    public class FileChangedTrigger : ObjTrigger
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
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileChangedTrigger));
            }
            else
            {
                Log.Debug("Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileChangedTrigger));
            }

            return result;
        }

        public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.DoesNotMatch;

            if (rule.Trigger != Trigger.FileChanged)
                return TriggerMatchType.DoesNotMatch;

            var baseResult = base.MatchesSource(rule, source);
            if (baseResult == TriggerMatchType.DoesNotMatch)
                return TriggerMatchType.DoesNotMatch;

            var fileChanges = FileManipulationDetector.GetChanges(source);
            if (fileChanges == null || fileChanges.Count == 0)
                return TriggerMatchType.DoesNotMatch;

            // Each flag is tested by masking, so a change carrying Modify or Rename alongside
            // other flags qualifies. The name checked is the new file's when present, otherwise
            // the old file's; if both are null, the pattern match fails and the entry is skipped.
            var triggerWildcards = GetWildcards(rule);

            // Check for modifications or renames matching wildcards
            bool hasMatchingChange = fileChanges.Any(c =>
                ((c.Action & FileChangeAction.Modify) == FileChangeAction.Modify ||
                 (c.Action & FileChangeAction.Rename) == FileChangeAction.Rename) &&
                (c.NewFile ?? c.OldFile) is ObjectFile file &&
                source.FilenameMatchesWildcard(file, triggerWildcards));

            // The base result passes through unchanged, keeping whichever match kind the base
            // check reported.
            return hasMatchingChange ? baseResult : TriggerMatchType.DoesNotMatch;
        }

        /// <summary>
        /// A null rule, a null list or an empty list yields the single pattern "*", matching any
        /// changed file; a configured list is returned as is.
        /// </summary>
        private static IEnumerable<string> GetWildcards(PropertyOperationsRule rule)
        {
            return rule?.FilenameWildcardsConfig?.Any() != true
                ? new[] { "*" }
                : rule.FilenameWildcardsConfig;
        }
    }
}
