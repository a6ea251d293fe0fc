/*
 * Pairs one trigger-based rule with the committed vault modifications it produced, so the results
 * of a rule can be passed around as one object.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;


namespace Fenleno.ExtensionKit.Common.VaultModifications

{
    public class CommittedRuleVaultModifications

    {
        public TriggerBasedRule Rule {get; set;}
        public List<CommittedVaultModification> Modifications {get; set;}

        public CommittedRuleVaultModifications(TriggerBasedRule rule, IEnumerable<CommittedVaultModification> modifications = null)
        {
            Rule = rule;
            // Copies the sequence into a new list, or starts with an empty one when none is given,
            // so the list is not null after construction.
            Modifications = modifications?.ToList() ?? new List<CommittedVaultModification>();
        }


    }
}
