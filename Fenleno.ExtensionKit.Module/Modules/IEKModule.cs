using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;

namespace Fenleno.ExtensionKit.Module.Modules
{

    /// <summary>
    /// Generic interface for a module of the EK framework
    /// </summary>
    public interface IEKModule
    {
        /// <summary>
        /// Identifier for this module's log or event entries; its meaning is set by each
        /// implementation.
        /// </summary>
        ushort EventId { get; }
        /// <summary>
        /// Abbreviation of the module
        /// </summary>
        string Key { get; }
        /// <summary>
        /// Name of the module
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Description of what the module does
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Enabled?
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// Stores module MFiles license.
        /// </summary>
        IApplicationLicense License { get; }
        /// <summary>
        /// Gets the current module status
        /// </summary>
        ModuleStatus Status { get; }
        /// <summary>
        /// Get current module audience
        /// </summary>
        ModuleAudience Audience { get; set; }
        /// <summary>
        /// Show module status in VAF dashboard
        /// </summary>
        bool ShowInVafDashboard { get; }

        /// <summary>
        /// List of commands
        /// </summary>
        List<CustomDomainCommand> Commands { get; }

        /// <summary>
        /// Sets the module MFiles license
        /// </summary>
        void SetLicense(IApplicationLicense license);

        /// <summary>
        /// Rerty an action for an object
        /// </summary>
        /// <param name="objID"></param>
        /// <param name="action"></param>
        void Retry(ObjID objID, Action action);

        /// <summary>
        /// Rety a function for an object with a return value
        /// </summary>
        /// <param name="objID"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        T Retry<T>(ObjID objID, Func<T> func);
    }


    /// <summary>
    /// Generic interface for a module of the EK framework
    /// </summary>
    public interface IEKModule<in TConfig, TAdvancedModuleSettings> : IEKModule where TConfig : EKModuleConfig<TAdvancedModuleSettings> where TAdvancedModuleSettings : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Fires when the run-time configuration for a solution has been updated.
        /// </summary>
        void OnConfigUpdate(Vault vault, TConfig oldConfig, TConfig newConfig, Common.Config.Environments.EnvironmentsConfiguration env);

        /// <summary>
        /// Validates the module configuration
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        IEnumerable<ValidationFinding> Validate(TConfig config);
    }

}
