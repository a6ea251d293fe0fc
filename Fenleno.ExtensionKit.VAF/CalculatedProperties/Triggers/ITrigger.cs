/*
 * Contract for matching a changed object against a calculated-property rule. MatchesSource reports
 * the relation as none, parent, child or single, and MatchesVaultSearch outputs the matched
 * object.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.CalculatedProperties;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Triggers
{
    public interface ITrigger
    {
        TriggerMatchType MatchesSource(CalculatedPropertyRule rule, ObjVerEx source);
        bool MatchesVaultSearch(CalculatedPropertyRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult);
    }

    public enum TriggerMatchType
    {
        None,
        Parent,
        Child,
        Single
    }
}
