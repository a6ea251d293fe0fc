/*
 * Checks whether a source object matches a trigger-based rule, either directly or through a vault
 * search that outputs the matched object.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Common.Triggers
{
    public interface ITrigger
    {
        bool MatchesSource(TriggerBasedRule rule, ObjVerEx source);
        bool MatchesVaultSearch(TriggerBasedRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult);
    }
}
