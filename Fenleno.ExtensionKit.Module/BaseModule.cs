using Polly;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.ExtMethods;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;
using SerilogTimings;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;

namespace Fenleno.ExtensionKit.Module
{
    /// <summary>
    /// Base class for a module to extend <c>MFiles.VAF</c> functionality to modules combined of multiple applications
    /// </summary>
    /// <typeparam name="T">Configuration class for the application</typeparam>
    /// <typeparam name="A">Configuration class for the application advanced settings</typeparam>
    public abstract class BaseModule<T, A> : IEKModule<T, A>, IEKModule
        where T : EKModuleConfig<A>
        where A : AdvancedModuleSettings, new()
    {
        protected string VaultApplicationClassName;

        private readonly Policy _retryPolicy;

        /// <summary>
        /// Module audience for the module selection 
        /// </summary>
        public virtual ModuleAudience Audience { get; set; } = ModuleAudience.Customer;
        /// <summary>
        /// Permanent vault connection for the module
        /// </summary>
        public Vault PermanentVault { get; }

        private IApplicationLicense _license;

        /// <summary>
        /// Module license
        /// </summary>
        public IApplicationLicense License
        {
            get { return _license; }
            private set { _license = value; }
        }


        /// <summary>
        /// Module license content
        /// </summary>
        public License LicenseContent => License is not {HasContent: true} ? null : License.Content<License>();

        /// <summary>
        /// Module configuration
        /// </summary>
        public T Config { get; protected set; }

        private readonly List<CustomDomainCommand> _commands = [];

        /// <summary>
        /// Module additional action commands
        /// </summary>
        public List<CustomDomainCommand> Commands => _commands;

        /// <summary>
        /// Module status as seen in M-Files admin
        /// </summary>
        public ModuleStatus Status
        {
            get
            {
                // Only a valid paid license or a demo license lets the module be anything other
                // than Unavailable; every other license state blocks it regardless of
                // configuration.
                var requiredLicenseStates = new[]
                {
                    MFApplicationLicenseStatus.MFApplicationLicenseStatusLicensedValid,
                    MFApplicationLicenseStatus.MFApplicationLicenseStatusNotLicensedDemo
                };

                // The license check runs before the config check, so an unlicensed module reports
                // Unavailable even when its configuration has Enabled set to true.
                if (!Licensed() || License is null ||
                    !requiredLicenseStates.Contains(License.LicenseStatus))
                {
                    return ModuleStatus.Unavailable;
                }


                // A null Config counts as Disabled, not as an error.
                if (Config is not {Enabled: true})
                {
                    return ModuleStatus.Disabled;
                }

                return ModuleStatus.Enabled;
            }
        }

        /// <summary>
        /// Abstract module EventId
        /// </summary>
        public abstract ushort EventId { get; }

        /// <summary>
        /// Abstract module Key
        /// </summary>
        public abstract string Key { get; }

        /// <summary>
        /// Abstract module Name
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Abstract module Description
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Indicates if this module should be enabled in the M-Files dashboards, by default true
        /// </summary>
        public virtual bool ShowInVafDashboard => true;
        /// <summary>
        /// Indicates whether this module is licensed - AVAILABLE TO OVERRIDE IN MODULES
        /// </summary>
        /// <returns>Is module licensed</returns>
        public virtual bool Licensed()
        {
            // A missing license, missing content or null module list all fall back to an empty
            // list, so any of them means not licensed.
            var licensedModules = LicenseContent?.Modules ?? [];

            if (!licensedModules.Any())
            {
                return false;
            }

            // The comparison relies on the declared order of the audience enum values: the license
            // user type must rank at or above this module's Audience, so a module with a higher
            // audience needs a higher licensed user type.
            if (LicenseContent is not null && LicenseContent.UserType >= Audience)
            {
                // The exact entry "All" grants every module; otherwise the list must contain this
                // module's Key, compared case-sensitively.
                return licensedModules.Contains("All") || licensedModules.Contains(Key);
            }

            return false;
        }

        /// <summary>
        /// Indicates whether the module is enabled
        /// </summary>
        public bool Enabled => Status == ModuleStatus.Enabled;

        /// <summary>
        /// Custom dashboard refresh command containing module settings and license status
        /// </summary>
        public CustomDomainCommand RefreshDomainCommand { get; }

        /// <summary>
        /// Module environment
        /// </summary>
        public EnvironmentsConfiguration Environment { get; set; }

        public static EnvironmentAliasAndType[] SupportedEnvironments()
        {
            return
            [
                new(
                    "CalendarAlias",
                    typeof(CalendarEnvironment))
            ];
        }
        /// <summary>
        /// Sets application license
        /// </summary>
        /// <param name="license">license</param>
        public void SetLicense(IApplicationLicense license)
        {
            License = license;
        }

        /// <summary>
        /// Validates the module configuration - available to override in module childs
        /// </summary>
        /// <param name="config">config</param>
        /// <returns>Validation findings</returns>
        public virtual IEnumerable<ValidationFinding> Validate(T config)
        {
            var errors = new List<ValidationFinding>();

            // if the module isn't disabled
            if (!Enabled) return errors;
            // Findings are collected only while the module is Enabled, so a disabled or unlicensed
            // module never reports configuration errors. A null result from the attribute
            // validation is treated as no findings.
            errors.AddRange(OptionallyRequiredAttribute.Validate(config, 0) ?? new List<ValidationFinding>());
            return errors;
        }

        /// <summary>
        /// Takes the new module configuration and environments - available to override in module childs
        /// </summary>
        public virtual void OnConfigUpdate(Vault vault, T oldConfig, T newConfig, EnvironmentsConfiguration env)
        {
            Config = newConfig;
            Environment = env;
        }


        /// <summary>
        /// Executes an extension method
        /// </summary>
        protected string ExecuteExtMethod<I>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            // With no vault or no extension method operations, the method returns an empty string
            // instead of throwing, so callers cannot tell this case apart from an extension method
            // that returned an empty string.
            if (vault?.ExtensionMethodOperations == null)
            {
                return string.Empty;
            }

            // The leading space lets the fragment follow "Executing" and "Execution of" directly.
            // The second template consumes the object argument, while the first leaves it unused
            // when objID is null.
            var extensionMethodType = objID == null
                ? " {ExtMethod} extension method"
                : " {ExtMethod} extension method for object {Obj}";
            Log.Verbose($"Executing{extensionMethodType}", methodName,
                objID != null ? objID.TryGetObjIDString() : null);

            using var operation = Operation.At(LogEventLevel.Verbose)?.Begin($"Execution of{extensionMethodType}",
                methodName, objID != null ? objID.TryGetObjIDString() : null);

            // The input is always serialized to JSON, so a null input is sent as the text "null".
            var result =
                vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod(methodName,
                    JsonConvert.SerializeObject(methodInput));
            // Complete is skipped if the call throws, so disposing the operation then records it
            // as abandoned rather than completed.
            operation?.Complete();
            return result;
        }

        /// <summary>
        /// Executes an extension method in a background
        /// </summary>
        protected void ExecuteExtMethodInBackground<I>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            if (vault == null) return;

            // The call goes through the generic "ExtensionMethodInBackground" method, which
            // receives the target method name and the already serialized input wrapped together,
            // so the input is serialized twice. The objID argument is not used here.
            var input = new BackgroundExtMethodInput(methodName, JsonConvert.SerializeObject(methodInput));


            if (vault.ExtensionMethodOperations == null) return;

            vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod("ExtensionMethodInBackground",
                JsonConvert.SerializeObject(input));
        }


        /// <summary>
        /// Executes an extension method in a background
        /// </summary>
        protected void ExecuteExtMethodInBackgroundMeasurePerformance<I>(string methodName, I methodInput, ObjID objID,
            Vault vault)
        {
            // This measures only the time taken to queue the background call, not the time the
            // method itself runs.
            using var op = Operation.Begin("Time of extension method in background");
            ExecuteExtMethodInBackground(methodName, methodInput, objID, vault);
            op.Complete();
        }

        protected void Retry(ObjID objID, Action action)
        {
            // Without a policy the action runs once, and its exceptions propagate to the caller
            // unchanged.
            if (_retryPolicy == null)
            {
                Log.Verbose("COM retry policy is not configured.");
                action?.Invoke();
                return;
            }

            // The context entries are made available to the policy, for example for its logging;
            // the action itself ignores the context. A null action does nothing on each attempt.
            _retryPolicy.Execute(context =>
                {
                    action?.Invoke();
                },
                new Dictionary<string, object>
                {
                    {"Obj ", objID != null ? objID.TryGetObjIDString() : null},
                    {"Action ", $"{Key}Actions"}
                }
            );
        }

        protected void Retry(Action action)
        {
            if (_retryPolicy == null)
            {
                Log.Verbose("COM retry policy is not configured.");
                action?.Invoke();
                return;
            }

            _retryPolicy.Execute(context =>
            {
                action?.Invoke();
            },
                new Dictionary<string, object>
                {
                    {"Action ", $"{Key}Actions"}
                }
            );
        }
    }
}
