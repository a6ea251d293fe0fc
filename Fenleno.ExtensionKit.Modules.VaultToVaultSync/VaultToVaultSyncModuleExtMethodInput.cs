using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync
{
    /// <summary>
    /// Generic module ext method input arguments.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.Module.RuleBasedModuleExtMethodInput" />
    public class VaultToVaultSyncModuleExtMethodInput : RuleBasedModuleExtMethodInput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VaultToVaultSyncModuleExtMethodInput"/> class.
        /// </summary>
        public VaultToVaultSyncModuleExtMethodInput()
        {
        }
    }
}
