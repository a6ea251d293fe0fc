/*
 * Provides the shared base for modules that are configured by a T settings object and licensed
 * through an application license. The constructor fixes the thread culture and stores the module's
 * identity, config and log. Status combines three checks: the license content, the license status
 * and Config.Enabled. Enabled, Validate and callers all rely on that result. OnConfigUpdate swaps
 * in the new config, and ExecuteExtMethod runs a vault extension method inside a timed debug log
 * operation.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Logging;
using Serilog.Events;
using SerilogTimings;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Newtonsoft.Json;

#endregion

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    #region Modules

    public abstract class BaseModule<T> : IEKModule<T> where T : EKModuleConfig
    {
        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException if name or license is null; a blank prettyName falls back
        /// to name, and a null description becomes empty.
        /// </summary>
        protected BaseModule(ushort eventId, string name, string prettyName, string description, IApplicationLicense license, T config)
        {
            // Ensure correct thread culture 
            Culture.SetThreadCultureToUserCulture();

            this.Config = config;

            // Set module event id
            this.EventId = eventId;

            this.Log = new Log(eventId, this);

            this.Key = name ?? throw new ArgumentNullException("name");
            this.License = license ?? throw new ArgumentNullException("license");
            this.Name = string.IsNullOrWhiteSpace(prettyName) ? name : prettyName;
            this.Description = description ?? string.Empty;
        }

        #endregion

        #region Configs

        public virtual T Config { get; protected set; }

        #endregion

        #region Implement IEkModule

        public ushort EventId { get; }

        public string Key { get; }

        public string Name { get; }

        public string Description { get; }

        public IApplicationLicense License { get; }

        public List<CustomDomainCommand> Commands => _commands;

        public ModuleStatus Status
        {
            get
            {
                // A module is Unavailable if the license lacks it or the license status is neither
                // Enabled nor Trial, so an expired license wins even when the config says enabled.
                if (!Licesned() || !(new[] { MFApplicationLicenseStatus.MFApplicationLicenseStatusEnabled, MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial }.Contains(this.License.LicenseStatus)))
                    return ModuleStatus.Unavailable;

                // A null Config counts as disabled.
                if ((this.Config?.Enabled ?? false) == false)
                    return ModuleStatus.Disabled;

                return ModuleStatus.Enabled;
            }
        }

        /// <summary>
        /// Determines if License allow this module work.
        /// </summary>
        /// <returns>if is licesned, return true.</returns>
        public bool Licesned()
        {
            // Missing license content yields an empty list, so the module is unlicensed; otherwise
            // "All" or an exact, case-sensitive match on Key grants it.
            var content = this.License.Content<License>();
            var modules = content?.Modules ?? new List<string>();
            return modules.Contains("All") || modules.Contains(this.Key);
        }

        public bool Enabled => this.Status == ModuleStatus.Enabled;

        public Log Log { get; set; }

        #endregion

        #region Events

        public virtual void OnConfigUpdate(Vault vault, T oldConfig, T newConfig)
        {
            Config = newConfig;
        }

        /// <summary>
        /// Checks this module's current Enabled state, not the Enabled flag inside the config
        /// argument; a disabled or unavailable module returns no findings.
        /// </summary>
        public virtual IEnumerable<ValidationFinding> Validate(T config)
        {
            var findings = new List<ValidationFinding>();

            // If disabled, return without validation
            if (!Enabled)
                return findings;

            // Add findings for required fields in the configuration
            findings.AddRange(OptionallyRequiredAttribute.Validate(config));

            return findings;
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Commands exposes this same list, so callers adding to Commands change it directly.
        /// </summary>
        private readonly List<CustomDomainCommand> _commands = new List<CustomDomainCommand>();
        #endregion

        protected void ExecuteExtMethod<I>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            using (var op = Operation.At(LogEventLevel.Debug)
                .Begin("Executing {Action} action for object {Obj}", methodName, objID?.UniqueObjectID())
                .EnrichWith("ModuleName", Name))
            {
                // The input is sent as JSON; if the call throws, Complete is skipped and disposing
                // the operation logs it as abandoned.
                vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod(methodName, JsonConvert.SerializeObject(methodInput));
                op.Complete();
            }
        }
    }

    #endregion
}
