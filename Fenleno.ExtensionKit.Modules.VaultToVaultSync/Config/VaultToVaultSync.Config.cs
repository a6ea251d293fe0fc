/*
 * Specializes the shared RuleGroup for vault-to-vault sync rules; the constructor only calls the
 * base.
 */
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    [System.Runtime.Serialization.DataContract]
    public class VaultToVaultSyncRuleGroup : RuleGroup<VaultToVaultSyncRule>
    {
        public VaultToVaultSyncRuleGroup() : base()
        {
        }
    }
}
