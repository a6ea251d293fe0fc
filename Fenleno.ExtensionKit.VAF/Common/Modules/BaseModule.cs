/*
 * Provides a base class for licensed vault modules: it works out module status from the license
 * and module config, validates config, runs vault extension methods, and retries COM calls. The
 * constructor builds a refresh dashboard command, reads the module config out of the application
 * config, and sets up a COM retry policy. Derived modules supply the identity members and the
 * config extraction. The Retry helpers and the retry log callback share a context dictionary whose
 * keys pick the log message.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;
using Polly;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public abstract class BaseModule<T, A> : IEKModule<T, A> where T : EKModuleConfig<A> where A : AdvancedModuleSettings, new()
    {
        #region ModuleInfo

        public abstract ushort EventId { get; }
        public abstract string Key { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public IApplicationLicense License { get; private set; }
        public T Config { get; protected set; }
        public abstract T GetConfigFromAppConfig(VAF.Config.Configuration appConfig);
        public List<CustomDomainCommand> Commands => commands;
        public ModuleStatus Status
        {
            get
            {
                // Only a valid license or one in its grace period counts as usable.
                MFApplicationLicenseStatus[] availableLicenseStatuses = new MFApplicationLicenseStatus[] { MFApplicationLicenseStatus.MFApplicationLicenseStatusValid, MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod };

                // With no license, a module missing from the license's module list, or any other
                // license status, the result is Unavailable. Otherwise Config.Enabled decides, and
                // a null Config gives Disabled.
                if (Licensed() && License != null && availableLicenseStatuses.Contains(License.LicenseStatus))
                {
                    return Config?.Enabled == true ? ModuleStatus.Enabled : ModuleStatus.Disabled;
                }

                return ModuleStatus.Unavailable;
            }
        }

        public virtual bool ShowInVafDashboard => true;

        public virtual bool Licensed()
        {
            // A null license or license content gives an empty list, so the module counts as
            // unlicensed.
            List<string> modules = License?.Content<License>()?.Modules ?? new List<string>();

            // An "All" entry licenses every module. Otherwise the list must contain this module's
            // Key exactly.
            return modules.Contains("All") || modules.Contains(Key);
        }

        #endregion

        #region Private

        private readonly List<CustomDomainCommand> commands;
        private readonly Policy retryPolicy;
        private readonly CustomDomainCommand refreshDomainCommand;
        #endregion

        #region Protected

        protected BaseModule(IApplicationLicense license, VAF.Config.Configuration appConfig)
        {
            Serilog.Log.Verbose("Initializing {ModuleName} module.", Name);

            // The command ID is built from Key, so each module gets its own refresh command.
            refreshDomainCommand = new CustomDomainCommand
            {
                ID = Key + "RefreshCmd",
                Blocking = true,
                DisplayName = "Refresh",
                HelpText = "Refresh dashboard",
                Execute = (c, o) =>
                {
                    if (c != null)
                    {
                        // Resets this module's stored current events page to "1", so the refreshed
                        // dashboard opens on the first page.
                        NamedValueStorageOperations.SetValueToNVS(c.Vault, Key + "CurrEventsPage", "1");
                    }

                    o?.RefreshDashboard();
                }
            };

            // Sets the thread culture to the user's culture before the config is read.
            Culture.SetThreadCultureToUserCulture();

            SetLicense(license);
            Config = GetConfigFromAppConfig(appConfig);

            // The Commands property reads this field, which has not been assigned yet. A new list
            // is therefore created, and the refresh command becomes its first entry.
            commands = Commands ?? new List<CustomDomainCommand>();
            Commands.Add(RefreshDomainCommand);

            // Only COMException is retried, and other exceptions pass straight through. The retry
            // count is read once here, while the wait is read from Config again before each retry.
            // For example, NoOfRetries 3 and RetryInterval 5000 give up to four attempts with 5
            // seconds between them. A config update changes the wait but not the count.
            retryPolicy = Policy.Handle<COMException>().WaitAndRetry(Config is EKModuleConfig<A> ekModuleConfig && ekModuleConfig.AdvancedSettings != null ? ekModuleConfig.AdvancedSettings.NoOfRetries : 3, attempt => TimeSpan.FromMilliseconds(Config is EKModuleConfig<A> ekModuleConfig && ekModuleConfig.AdvancedSettings != null ? ekModuleConfig.AdvancedSettings.RetryInterval : 5000),
                 (exc, ts, retry, ctx) =>
                 {
                     var comExc = exc as COMException;
                     // The COMException Message() extension is used when the error is a COM error,
                     // otherwise the plain exception message.
                     string excMessage = comExc != null ? comExc.Message() : exc != null ? exc.Message : null;

                     // The context keys choose the log message. The object ID overload of Retry
                     // always sets both keys, so it takes this branch even when objID is null.
                     if (ctx is { } && ctx.ContainsKey("Action") && ctx.ContainsKey("Obj"))
                     {
                         Serilog.Log.Verbose("Retry {Retry}/{MaxRetries} for action {Action} on object {Obj} after error: {Error}.", retry, Config is EKModuleConfig<A> ekModuleConfig && ekModuleConfig.AdvancedSettings != null ? ekModuleConfig.AdvancedSettings.NoOfRetries : 3, ctx["Action"], ctx["Obj"], excMessage?.TrimEnd('.'));
                     }
                     else if (ctx is { } && ctx.ContainsKey("Action"))
                     {
                         Serilog.Log.Verbose("Retry {Retry}/{MaxRetries} for action {Action} after error: {Error}.", retry, Config is EKModuleConfig<A> ekModuleConfig && ekModuleConfig.AdvancedSettings != null ? ekModuleConfig.AdvancedSettings.NoOfRetries : 3, ctx["Action"], excMessage?.TrimEnd('.'));
                     }
                     else
                     {
                         Serilog.Log.Verbose("Retry {Retry}/{MaxRetries} after error: {Error}.", retry, Config is EKModuleConfig<A> ekModuleConfig && ekModuleConfig.AdvancedSettings != null ? ekModuleConfig.AdvancedSettings.NoOfRetries : 3, excMessage?.TrimEnd('.'));
                     }
                 });
        }

        #endregion

        #region Public

        public bool Enabled => Status == ModuleStatus.Enabled;

        public CustomDomainCommand RefreshDomainCommand => refreshDomainCommand;

        public void SetLicense(IApplicationLicense license)
        {
            License = license;
        }

        /// <summary>
        /// Overrides that don't call the base leave Config at its old value.
        /// </summary>
        public virtual void OnConfigUpdate(Vault vault, T oldConfig, T newConfig)
        {
            Config = newConfig;
        }

        public void OnAppConfigUpdate(Vault vault, VAF.Config.Configuration oldConfig, VAF.Config.Configuration newConfig)
        {
            // Both application configs are reduced to this module's config before being passed on.
            OnConfigUpdate(vault, GetConfigFromAppConfig(oldConfig), GetConfigFromAppConfig(newConfig));
        }

        public IEnumerable<ValidationFinding> ValidateOnAppConfigUpdate(VAF.Config.Configuration config)
        {
            return Validate(GetConfigFromAppConfig(config));
        }

        public virtual IEnumerable<ValidationFinding> Validate(T config)
        {
            List<ValidationFinding> findings = new List<ValidationFinding>();

            // Validation is skipped whenever the module's current Status is not Enabled, and the
            // result is then an empty list.
            if (!Enabled)
            {
                return findings;
            }

            // A null result from the attribute check adds nothing.
            findings.AddRange(OptionallyRequiredAttribute.Validate(config) ?? new List<ValidationFinding>());

            return findings;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Serializes the input to JSON and runs the named vault extension method synchronously.
        /// The call is timed as a Debug-level operation.
        /// </summary>
        protected void ExecuteExtMethod<I>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            // Without a vault or its extension method operations, nothing runs and nothing is
            // logged.
            if (vault?.ExtensionMethodOperations == null)
            {
                return;
            }

            if (objID != null)
            {
                using (var operation = Operation.At(Serilog.Events.LogEventLevel.Debug)?.Begin("Executing {ExtMethod} extension method for object {Obj}", methodName, objID.UniqueObjectID()))
                {
                    // If this call throws, Complete is skipped, so SerilogTimings records the
                    // operation as abandoned when it is disposed.
                    vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod(methodName, JsonConvert.SerializeObject(methodInput));

                    operation?.Complete();
                }
            }
            else
            {
                using (var operation = Operation.At(Serilog.Events.LogEventLevel.Debug)?.Begin("Executing {ExtMethod} extension method", methodName))
                {
                    vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod(methodName, JsonConvert.SerializeObject(methodInput));

                    operation?.Complete();
                }
            }
        }

        /// <summary>
        /// Runs nothing directly. It passes the method name and the serialized input to the
        /// "ExtensionMethodInBackground" extension method.
        /// </summary>
        protected void ExecuteExtMethodInBackground<I>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            if (vault == null)
            {
                return;
            }

            // The input is serialized here and then serialized again inside the wrapper, so it
            // arrives as a JSON string inside the wrapper's JSON.
            var input = new BackgroundExtMethodInput(methodName, JsonConvert.SerializeObject(methodInput));
            if (vault.ExtensionMethodOperations == null)
            {
                return;
            }

            vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod("ExtensionMethodInBackground", JsonConvert.SerializeObject(input));
        }

        /// <summary>
        /// Runs the action under the COM retry policy. The context carries the object's unique ID
        /// and an action label built from Key for the retry log.
        /// </summary>
        protected void Retry(ObjID objID, Action action)
        {
            var ctx = new Dictionary<string, object>() { { "Obj", objID != null ? objID.UniqueObjectID() : null }, { "Action", Key + "Actions" } };
            if (retryPolicy == null)
            {
                Serilog.Log.Verbose("COM retry policy is not configured.");

                action?.Invoke();
            }
            else
            {
                // Every retry calls the whole action again, so any work it did before the failure
                // is repeated.
                retryPolicy.Execute(c =>
                {
                    action?.Invoke();
                }, ctx);
            }
        }

        /// <summary>
        /// Same as the object ID overload, but the context has no "Obj" key, so retries log only
        /// the action label.
        /// </summary>
        protected void Retry(Action action)
        {
            var ctx = new Dictionary<string, object>() { { "Action", Key + "Actions" } };
            if (retryPolicy == null)
            {
                Serilog.Log.Verbose("COM retry policy is not configured.");

                action?.Invoke();
            }
            else
            {
                retryPolicy.Execute(c =>
                {
                    action?.Invoke();
                }, ctx);
            }
        }

        #endregion
    }
}
