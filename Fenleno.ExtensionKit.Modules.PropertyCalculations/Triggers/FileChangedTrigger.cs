/*
 * Decides whether a property calculation rule that fires on file modifications applies to an
 * object version, and treats renames as modifications too. Disabled rules and other trigger kinds
 * are rejected first. The base object trigger must then match. After that, at least one detected
 * change flagged as modified or renamed must involve a file whose name fits the rule's wildcards.
 * The boolean overload accepts any trigger-based rule, delegates to the typed check and logs the
 * result.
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
    public class FileChangedTrigger : ObjTrigger
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks whether this trigger type does match the given source definition
        /// </summary>
        public override bool MatchesSource(TriggerBasedRule rule, ObjVerEx source)
        {
            // A rule that is not a property calculation rule, including null, yields false without
            // running any checks.
            var res = rule is PropertyCalculationRule pchr && this.MatchesSource(pchr, source) != TriggerMatchType.None;

            Log.Debug(res
                    ? "Object {Obj}, version {ObjVer} matches {TriggerType} source conditions."
                    : "Object {Obj}, version {ObjVer} does not match {TriggerType} source conditions.",
                source.TryGetObjIDString(), source.TryGetObjVerString(), nameof(FileChangedTrigger));

            return res;
        }

        public override TriggerMatchType MatchesSource(PropertyCalculationRule rule, ObjVerEx source)
        {
            if (rule == null || !rule.Enabled)
            {
                return TriggerMatchType.None;
            }

            if (rule.Trigger != Trigger.FileChanged)
            {
                return TriggerMatchType.None;
            }

            // If the base check passes, its match type is what gets returned; the later file
            // checks can only veto it.
            var baseObjTriggerMatch = base.MatchesSource(rule, source);

            if (baseObjTriggerMatch == TriggerMatchType.None)
            {
                return TriggerMatchType.None;
            }

            IList<FileChange> fileChanges = FileManipulationDetector.GetChanges(source);
            // Without detected changes nothing can match, whether GetChanges returned null or an
            // empty list.
            if (fileChanges == null || fileChanges.Count == 0)
            {
                return TriggerMatchType.None;
            }

            var wildcards = GetWildcards(rule);

            // The filename tested is the new file's when it is present and the old file's
            // otherwise. The type pattern also skips any change that has neither file. Because
            // HasFlag is used, a change flagged both added and modified still counts here.
            if (!fileChanges.Any(c => (c.Action.HasFlag(FileChangeType.FileModified) || c.Action.HasFlag(FileChangeType.FileRenamed)) &&
                                      (c.NewFile ?? c.OldFile) is MFilesAPI.ObjectFile file &&
                                      source.FilenameMatchesWildcard(file, wildcards)))
            {
                return TriggerMatchType.None;
            }

            return baseObjTriggerMatch;
        }

        /// <summary>
        /// Returns the rule's wildcards, or a single "*" pattern when the list is null or empty.
        /// </summary>
        private static IEnumerable<string> GetWildcards(PropertyCalculationRule rule)
        {
            return rule?.FilenameWildcards?.Any() == true
                ? rule.FilenameWildcards
                : new[] { "*" };
        }
    }
}
