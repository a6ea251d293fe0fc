/*
 * Extension methods that select rules from a sequence by trigger kind or execution mode, or find
 * one rule by exact name or alias. Each filter is a lazy LINQ Where, so it runs only when
 * enumerated and returns null, not an empty sequence, when the input is null. The two lookups read
 * the input once into a list and throw when more than one rule matches.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common
{
    public static class TriggerBasedRulesExtensions
    {
        public static IEnumerable<TriggerBasedRule> FilterEventBasedRules(this IEnumerable<TriggerBasedRule> rules)
        {
            // Null entries are dropped, and any trigger other than Scheduled, RunOnce and
            // Orchestrated counts as event-based, so among non-null rules this is the complement
            // of the next three filters.
            return rules?.Where(r => r != null && r.Trigger != Trigger.Scheduled && r.Trigger != Trigger.RunOnce && r.Trigger != Trigger.Orchestrated);
        }


        public static IEnumerable<TriggerBasedRule> FilterRunOnceRules(this IEnumerable<TriggerBasedRule> rules)
        {
            // Null entries fall out because r?.Trigger is then null and never equals an enum
            // value.
            return rules?.Where(r => r?.Trigger == Trigger.RunOnce);
        }

        public static IEnumerable<TriggerBasedRule> FilterScheduledRules(this IEnumerable<TriggerBasedRule> rules)
        {
            return rules?.Where(r => r?.Trigger == Trigger.Scheduled);
        }

        public static IEnumerable<TriggerBasedRule> FilterOrchestratedRules(this IEnumerable<TriggerBasedRule> rules)
        {
            return rules?.Where(r => r?.Trigger == Trigger.Orchestrated);
        }

        public static IEnumerable<TriggerBasedRule> FilterBackgroundTransactionalRules(this IEnumerable<TriggerBasedRule> rules)
        {
            return rules?.Where(r => r?.ExecutionMode == ExecutionMode.BackgroundTransaction);
        }
        
        public static IEnumerable<TriggerBasedRule> FilterBackgroundNonTransactionalRules(this IEnumerable<TriggerBasedRule> rules)
        {
            return rules?.Where(r => r?.ExecutionMode == ExecutionMode.Background);
        }

        public static TriggerBasedRule GetUniqueRuleByName(this IEnumerable<TriggerBasedRule> rules, string ruleName)
        {
            // Whitespace-only names return null before the rules are read.
            if (string.IsNullOrWhiteSpace(ruleName)) return null;
            
            // String == is ordinal and case-sensitive, so "Sync" and "sync" do not match.
            var rulesWithSameName = rules?.Where(r => r?.Name == ruleName).ToList();
            
            if (rulesWithSameName == null || !rulesWithSameName.Any())
                return null;
            
            // Two rules both named "Sync" make this throw instead of returning either one.
            if (rulesWithSameName.Count > 1)
                throw new System.Exception($"Rule name '{ruleName}' is not unique.");

            return rulesWithSameName.FirstOrDefault();
        }
        
        public static TriggerBasedRule GetUniqueRuleByAlias(this IEnumerable<TriggerBasedRule> rules, string ruleAlias)
        {
            if (string.IsNullOrWhiteSpace(ruleAlias)) return null;

            var rulesWithSameAlias = rules?.Where(r => r?.Alias == ruleAlias).ToList();
            
            if (rulesWithSameAlias == null || !rulesWithSameAlias.Any())
                return null;
            
            if (rulesWithSameAlias.Count > 1)
                throw new System.Exception($"Rule alias '{ruleAlias}' is not unique.");
            
            return rulesWithSameAlias.FirstOrDefault();
        }
    }
}
