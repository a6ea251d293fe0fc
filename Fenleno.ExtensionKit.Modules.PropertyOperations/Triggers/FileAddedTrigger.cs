/*
 * Decides whether a property-operations rule fires because a file was added to an object version.
 * The generic MatchesSource overload narrows any TriggerBasedRule to PropertyOperationsRule and
 * logs the outcome, while the typed overload first rejects disabled rules and rules whose Trigger
 * is not FileAdded, then defers to the base ObjTrigger check, and only then asks
 * FileManipulationDetector for the version's file changes, looking for an added file whose name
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
    /// Trigger that detects when a new file is added to a document's files list.
    /// </summary>
    public class FileAddedTrigger : ObjTrigger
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
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileAddedTrigger));
            }
            else
            {
                Log.Debug("Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                    source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileAddedTrigger));
            }

            return result;
        }

        public override TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
                return TriggerMatchType.DoesNotMatch;

            if (rule.Trigger != Trigger.FileAdded)
                return TriggerMatchType.DoesNotMatch;

            var baseResult = base.MatchesSource(rule, source);
            if (baseResult == TriggerMatchType.DoesNotMatch)
                return TriggerMatchType.DoesNotMatch;

            var fileChanges = FileManipulationDetector.GetChanges(source);
            if (fileChanges == null || fileChanges.Count == 0)
                return TriggerMatchType.DoesNotMatch;

            // The Add test below masks the flag, so a change whose Action also carries other flags
            // still counts; entries with a null NewFile are skipped.
            var triggerWildcards = GetWildcards(rule);

            // Check for additions matching wildcards
            bool hasMatchingAddition = fileChanges.Any(c =>
                (c.Action & FileChangeAction.Add) == FileChangeAction.Add &&
                c.NewFile != null &&
                source.FilenameMatchesWildcard(c.NewFile, triggerWildcards));

            // The base result passes through unchanged, keeping whichever match kind the base
            // check reported.
            return hasMatchingAddition ? baseResult : TriggerMatchType.DoesNotMatch;
        }

        /// <summary>
        /// A null rule, a null list or an empty list yields the single pattern "*", so the rule
        /// fires on any added file; a list such as ["*.pdf"] is returned as is.
        /// </summary>
        private static IEnumerable<string> GetWildcards(PropertyOperationsRule rule)
        {
            return rule?.FilenameWildcardsConfig?.Any() != true
                ? new[] { "*" }
                : rule.FilenameWildcardsConfig;
        }
    }
}
