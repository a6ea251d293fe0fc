/*
 * Ties the uncommitted modifications produced by one trigger-based rule to the source object and
 * the vault search result it ran against, plus optional extra data.
 */
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.VaultModifications

{
    public class UncommittedRuleModifications

    {
        public TriggerBasedRule Rule {get; set;}
        public ObjID Source {get; set;}
        public ObjID VaultSearchResult {get; set;}
        public List<UncommittedModification> Modifications {get; set;}
        public object AdditionalData {get; set;}

        public UncommittedRuleModifications(TriggerBasedRule rule, ObjID source, ObjID vaultSearchResult, IEnumerable<UncommittedModification> modifications = null)
        {
            Rule = rule;
            Source = source;
            VaultSearchResult = vaultSearchResult;
            Modifications = modifications?.ToList() ?? new List<UncommittedModification>();
        }

        /// <summary>
        /// True when at least one contained UncommittedModification has changes; an empty list, or
        /// one where every entry is empty, gives false.
        /// </summary>
        public bool HasModifications()
        {
            return Modifications.Any(m => m.ContainsChanges());
        }

    }
}
