/*
 * Checks whether a copy-properties rule applies to an object. The result tells whether the object
 * matched as source, as target, or not at all, and a vault-search match returns the found object
 * through the out parameter.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.CopyProperties;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Triggers
{
    public interface ITrigger
    {
        TriggerMatchType MatchesSource(CopyPropertiesRule rule, ObjVerEx source);

        bool MatchesVaultSearch(CopyPropertiesRule rule, ObjVerEx source, out ObjVerEx vaultSearchResult);
    }

    public enum TriggerMatchType
    {
        None = 0,
        Source = 1,
        Target = 2,
    }
}
