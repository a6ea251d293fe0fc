/*
 * Defines the module status values and the contracts every Extension Kit module follows. IEKModule
 * covers identity (event ID, key, name, description), license, status and dashboard commands, plus
 * hooks that receive the whole application configuration before and after a change and validate
 * it. IEKModule<T, A> narrows this to the module's own configuration section:
 * GetConfigFromAppConfig extracts the section from the application configuration, and
 * OnConfigUpdate and Validate then work on that section only.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public enum ModuleStatus
    {
        Unavailable,
        Enabled,
        Disabled
    }
}

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    /// <summary>
    /// Base interface for all Extension Kit modules.
    /// </summary>
    public interface IEKModule
    {
        ushort EventId { get; }
        string Key { get; }
        string Name { get; }
        string Description { get; }
        bool Enabled { get; }
        IApplicationLicense License { get; }
        ModuleStatus Status { get; }

        //To show command on dashboard
        bool ShowInVafDashboard { get; }
        List<CustomDomainCommand> Commands { get; }

        void SetLicense(IApplicationLicense license);
        void OnAppConfigUpdate(Vault vault, VAF.Config.Configuration oldConfig, VAF.Config.Configuration newConfig);
        IEnumerable<ValidationFinding> ValidateOnAppConfigUpdate(VAF.Config.Configuration config);
    }

    /// <summary>
    /// Interface for specific configuration type.
    /// </summary>
    public interface IEKModule<T, A> : IEKModule where T : EKModuleConfig<A> where A : AdvancedModuleSettings, new()
    {
        T GetConfigFromAppConfig(VAF.Config.Configuration appConfig);
        void OnConfigUpdate(Vault vault, T oldConfig, T newConfig);
        IEnumerable<ValidationFinding> Validate(T config);
    }
}
