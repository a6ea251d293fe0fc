/*
 * Declares a contract for running an action on a source object version under a sync rule.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
    public interface IVaultToVaultAction
    {
        bool TryExecute(ObjVerEx source, VaultToVaultSyncRule rule);
        void Execute(ObjVerEx source, VaultToVaultSyncRule rule);
    }
}
