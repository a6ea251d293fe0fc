/*
 * Defines a trigger contract that classifies how a source object matches a rule and reports
 * whether it matches the rule's vault search, handing back the search result through the out
 * parameter.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Triggers
{
    public interface ITrigger
    {
        TriggerMatchType MatchesSource(PropertyOperationsRule rule, ObjVerEx source);

        bool MatchesVaultSearch(PropertyOperationsRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult);
    }
}
