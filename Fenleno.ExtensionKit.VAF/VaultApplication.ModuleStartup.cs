/*
 * Builds one integration module per feature and publishes it through a static member of
 * VaultApplication. Each startup method passes the same inputs to its module's constructor: the
 * license, the feature's own configuration section, the shared Environments section, the full type
 * name of VaultApplication, the permanent vault and the task manager. Each then stores the new
 * instance in the matching static member before returning it. The methods share no other state,
 * and their order among themselves does not change their results.
 */
using Newtonsoft.Json;
using MFiles.VAF;
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Modules;
using ObjType = MFilesAPI.MFBuiltInObjectType;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Creates the SQL integration module from the SqlIntegration section of the current
        /// configuration.
        /// </summary>
        private Fenleno.ExtensionKit.Modules.SqlIntegration.SqlIntegrationModule SqlIntegrationModule_Startup()
        {
            // The null-conditional reads make both section arguments null when Configuration is
            // unset, rather than throwing, so the module constructor receives nulls in that case.
            var result = new Fenleno.ExtensionKit.Modules.SqlIntegration.SqlIntegrationModule(
                          this.License,
                          this.Configuration?.SqlIntegration,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            // The static member is shared by every VaultApplication instance, and each call
            // overwrites the instance stored by the previous call.
            VaultApplication.SqlIntegrationModule = result;
            return result;
        }
        /// <summary>
        /// Works like the SQL startup method but reads the HttpIntegration section. The module type
        /// is named relative to the enclosing namespace rather than fully qualified.
        /// </summary>
        private HttpIntegration.HttpIntegrationModule HttpIntegrationModule_Startup()
        {
            var result = new HttpIntegration.HttpIntegrationModule(
                          this.License,
                          this.Configuration?.HttpIntegration,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            // Replaces any previously published HTTP module on every call.
            VaultApplication.HttpIntegrationModule = result;
            return result;
        }
        /// <summary>
        /// Creates the vault-to-vault sync module from the VaultToVaultSync section, together with
        /// the shared Environments section.
        /// </summary>
        private Fenleno.ExtensionKit.Modules.VaultToVaultSync.VaultToVaultSyncModule VaultToVaultSyncModule_Startup()
        {
            var result = new Fenleno.ExtensionKit.Modules.VaultToVaultSync.VaultToVaultSyncModule(
                          this.License,
                          this.Configuration?.VaultToVaultSync,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            VaultApplication.VaultToVaultSyncModule = result;
            return result;
        }
        /// <summary>
        /// Creates the versioning module from the Versioning section. Only the section argument
        /// differs from the other startup methods.
        /// </summary>
        private Fenleno.ExtensionKit.Modules.Versioning.VersioningModule VersioningModule_Startup()
        {
            var result = new Fenleno.ExtensionKit.Modules.Versioning.VersioningModule(
                          this.License,
                          this.Configuration?.Versioning,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            VaultApplication.VersioningModule = result;
            return result;
        }  
        /// <summary>
        /// Creates the data transfer module from the DataTransfer section of the configuration.
        /// </summary>
        private Fenleno.ExtensionKit.Modules.DataTransfer.DataTransferModule DataTransferModule_Startup()
        {
            var result = new Fenleno.ExtensionKit.Modules.DataTransfer.DataTransferModule(
                          this.License,
                          this.Configuration?.DataTransfer,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            VaultApplication.DataTransferModule = result;
            return result;
        }    
        /// <summary>
        /// Creates the Word integration module from the WordIntegration section of the
        /// configuration.
        /// </summary>
        private Fenleno.ExtensionKit.Modules.WordIntegration.WordIntegrationModule WordIntegrationModule_Startup()
        {
            var result = new Fenleno.ExtensionKit.Modules.WordIntegration.WordIntegrationModule(
                          this.License,
                          this.Configuration?.WordIntegration,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            VaultApplication.WordIntegrationModule = result;
            return result;
        }
        /// <summary>
        /// Creates the Word writer module from the WordWriter section, which is separate from the
        /// WordIntegration section.
        /// </summary>
        private Fenleno.ExtensionKit.Modules.WordWriter.WordWriterModule WordWriterModule_Startup()
        {
            var result = new Fenleno.ExtensionKit.Modules.WordWriter.WordWriterModule(
                          this.License,
                          this.Configuration?.WordWriter,
                          this.Configuration?.Environments,
                          typeof(VaultApplication).FullName,
                          this.PermanentVault,
                          this.TaskManager);

            // Each call publishes a new instance, so whatever still holds the previous one keeps
            // using the older object.
            VaultApplication.WordWriterModule = result;
            return result;
        }
    }

}
