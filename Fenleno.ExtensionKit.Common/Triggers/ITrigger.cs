/*
 * Contract for testing objects against a trigger-based rule: checking a given source object,
 * optionally returning a vault search hit, or fetching vault objects by ID or by search, each
 * paired with a match flag.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Common.Triggers
{
    public interface ITrigger
    {
        bool MatchesSource(TriggerBasedRule rule, ObjVerEx source);

        bool MatchesVaultSearch(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult);

        (ObjVerEx obj, bool matches) GetObjVerFromIDOnVault(TriggerBasedRule rule, MFilesAPI.Vault vault, string objectType, int id);

        System.Collections.Generic.IEnumerable<(ObjVerEx obj, bool matches)> GetSourceObjectsMatchingVaultSearch(TriggerBasedRule rule, MFilesAPI.Vault vault);
    }
}
