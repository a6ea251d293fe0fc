/*
 * Resolves the existing vault object that receives an archiving action's output. It works from the
 * configured destination type, the triggering object, a vault-search object and the destination
 * config. Each branch yields at most one object, and null means no existing object was resolved.
 */
using MFiles.VAF.Common;
using System.Linq;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Modules.Archiving.Config.Common;

namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public static class VaultDestinationTypeExtensions
    {
        public static ObjVerEx GetDestinationObject(this VaultDestinationType destinationType, ObjVerEx triggerObj, ObjVerEx vaultSearch, ArchiveActionVaultDestination vaultDestinationConfig)
        {
            switch (destinationType)
            {
                case VaultDestinationType.TriggerSource:
                    return triggerObj;
                // Follows the configured reference alias from the trigger object and takes the
                // first object found. A null trigger or a null expansion gives null.
                case VaultDestinationType.TriggerSourceReference:
                    if (triggerObj is null)
                    {
                        return null;
                    }

                    var triggerObjRefs = triggerObj.ExpandReferenceTree(vaultDestinationConfig.Reference.Alias);

                    if (triggerObjRefs is null)
                    {
                        return null;
                    }

                    return triggerObjRefs.FirstOrDefault();
                // Runs the configured search relative to the trigger object and uses the first
                // hit. A missing config, a missing search or a null result gives null.
                case VaultDestinationType.Search:
                    if (vaultDestinationConfig is null || vaultDestinationConfig.Search is null)
                    {
                        return null;
                    }

                    var searchTargets = TargetSearch.GetTargets(vaultDestinationConfig.Search, triggerObj);

                    if (searchTargets is null)
                    {
                        return null;
                    }

                    return searchTargets.FirstOrDefault();
                case VaultDestinationType.VaultSearch:
                    return vaultSearch;
                // NewObject, and any value not listed, return null.
                case VaultDestinationType.NewObject:
                default:
                    return null;
            }
        }
    }
}
