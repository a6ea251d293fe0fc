// Constructor of the newer module base (Modules/BaseModule); every base of the Modules folder calls it with
// (license, config, env, vaultApplicationClassName, permanentVault, taskManager).
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Polly;
using Fenleno.ExtensionKit.Common.Config.Environments;

namespace Fenleno.ExtensionKit.Module.Modules
{
    public abstract partial class BaseModule<TModuleConfig, TAdvancedSettings>
    {
        /// <summary>
        /// Stores the dependencies that the other members read later; config may be null, in which
        /// case Status reports Disabled or Unavailable and retries use their defaults.
        /// </summary>
        protected BaseModule(IApplicationLicense license, TModuleConfig config, EnvironmentsConfiguration env, string vaultApplicationClassName, MFilesAPI.Vault permanentVault, TaskManager taskManager)
        {
            License = license;
            Config = config;
            Environment = env;
            VaultApplicationClassName = vaultApplicationClassName;
            _permanentVault = permanentVault;
            _taskManager = taskManager;
            _commands = new List<CustomDomainCommand>();
            // Only COMException triggers a retry. The retry count is fixed here from NoOfRetries
            // (3 when settings are missing), while the wait is read from Config on each retry, so
            // a later OnConfigUpdate changes the interval but not the count.
            _policy = Policy.Handle<COMException>().WaitAndRetry(config?.AdvancedSettings?.NoOfRetries ?? 3, RetryGeneratorHandler, RetryOnExceptionHandler);
        }
    }
}
