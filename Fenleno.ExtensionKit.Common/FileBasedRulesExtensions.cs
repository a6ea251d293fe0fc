using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Exceptions;

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Extensions for collections of <see cref="FileBasedRule"/>.
    /// </summary>
    public static class FileBasedRulesExtensions
    {
        /// <summary>
        /// Filters file based rules by eventTriggered value.
        /// </summary>
        /// <param name="rules">List of file based rules.</param>
        /// <returns>List of event triggered rules.</returns>
        public static IEnumerable<FileBasedRule> FilterEventBasedRules(this IEnumerable<FileBasedRule> rules)
        {
            if (rules == null) { return null; }
            // Null entries are dropped, and any trigger other than the three listed counts as
            // event based, so a new trigger value would land here unless it is excluded.
            return rules.Where(r => r != null && r.Trigger != Trigger.Scheduled && r.Trigger != Trigger.RunOnce && r.Trigger != Trigger.Orchestrated);
        }

            /// <summary>
        /// Filters file based rules by runOnce value.
        /// </summary>
        /// <param name="rules">List of file based rules.</param>
        /// <returns>List of runOnce rules.</returns>
        public static IEnumerable<FileBasedRule> FilterRunOnceRules(this IEnumerable<FileBasedRule> rules)
        {
            if (rules == null) { return null; }
            // The null-conditional yields a nullable trigger, so null entries never match and are
            // skipped.
            return rules.Where(r => r?.Trigger == Trigger.RunOnce);
        }

            /// <summary>
        /// Filters file based rules by scheduled value.
        /// </summary>
        /// <param name="rules">List of file based rules.</param>
        /// <returns>List of scheduled rules.</returns>
        public static IEnumerable<FileBasedRule> FilterScheduledRules(this IEnumerable<FileBasedRule> rules)
        {
            if (rules == null) { return null; }
            return rules.Where(r => r?.Trigger == Trigger.Scheduled);
        }

            /// <summary>
        /// Filters file based rules by orchestrated value.
        /// </summary>
        /// <param name="rules">List of file based rules.</param>
        /// <returns>List of orchestrated rules.</returns>
        public static IEnumerable<FileBasedRule> FilterOrchestratedRules(this IEnumerable<FileBasedRule> rules)
        {
            if (rules == null) { return null; }
            return rules.Where(r => r?.Trigger == Trigger.Orchestrated);
        }

        /// <summary>
        /// Gets a unique rule from a list by rule name. Throws exception if the rule name is not unique.
        /// Returns null if no rule is found with the given name.
        /// </summary>
        /// <param name="rules">List of file based rules.</param>
        /// <param name="ruleName">Name of the rule.</param>
        public static FileBasedRule GetUniqueRuleByName(this IEnumerable<FileBasedRule> rules, string ruleName)
        {
            // Empty or whitespace names never match anything; null is returned instead of
            // searching.
            if (string.IsNullOrWhiteSpace(ruleName)) { return null; }
            if (rules == null) { return null; }

            // Materialised so the count can be checked without enumerating the source twice; the
            // comparison is ordinal and case sensitive.
            var rulesWithMatchingName = rules?.Where(r => r?.Name == ruleName).ToList();
            if (rulesWithMatchingName == null) { return null; }
            if (!rulesWithMatchingName.Any()) { return null; }
            // Two or more matches are treated as a configuration error, not resolved by picking
            // one.
            if (rulesWithMatchingName.Count > 1) { throw new FileBasedRulesExtensionsException($"Rule name '{ruleName}' is not unique."); }
            return rulesWithMatchingName.FirstOrDefault();
        }

        /// <summary>
        /// Gets a unique rule from a list by rule alias. Throws exception if the rule alias is not unique.
        /// Returns null if no rule is found with the given alias.
        /// </summary>
        /// <param name="rules">List of file based rules.</param>
        /// <param name="ruleAlias">Alias of the rule.</param>
        public static FileBasedRule GetUniqueRuleByAlias(this IEnumerable<FileBasedRule> rules, string ruleAlias)
        {
            // Empty or whitespace aliases never match anything; null is returned instead of
            // searching.
            if (string.IsNullOrWhiteSpace(ruleAlias)) { return null; }
            if (rules == null) { return null; }

            // Alias comparison is ordinal and case sensitive, and null entries are skipped.
            var rulesWithMatchingAlias = rules?.Where(r => r?.Alias == ruleAlias).ToList();
            if (rulesWithMatchingAlias == null) { return null; }
            if (!rulesWithMatchingAlias.Any()) { return null; }
            // An alias shared by two or more rules throws rather than choosing one.
            if (rulesWithMatchingAlias.Count > 1) { throw new FileBasedRulesExtensionsException($"Rule alias '{ruleAlias}' is not unique."); }
            return rulesWithMatchingAlias.FirstOrDefault();
        }
    }
}
