/*
 * Provides the shared base for licensed vault modules: it works out whether a module is
 * unavailable, disabled or enabled, calls vault extension methods with JSON input and scoped
 * logging, and runs actions through an optional Polly retry policy. Status first checks the
 * license object, its status and Licensed(), and only then looks at Config.Enabled, so licensing
 * always outranks configuration. OnConfigUpdate replaces Config and Environment. Status, Validate,
 * the retry delay and the retry log messages all read these values afterwards. The retry delay and
 * the logged retry maximum fall back to defaults when Config or its advanced settings are null.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.MultiserverMode;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Module.Modules
{
    public abstract partial class BaseModule<TModuleConfig, TAdvancedSettings> : IEKModule<TModuleConfig, TAdvancedSettings>
        where TModuleConfig : EKModuleConfig<TAdvancedSettings>
        where TAdvancedSettings : AdvancedModuleSettings, new()
    {
        protected string VaultApplicationClassName;

        #region Dependencies

        /// <summary>
        /// Starts as Unknown until a caller or subclass sets Audience. Licensed() compares it, as
        /// an integer, against the license's user type.
        /// </summary>
        private ModuleAudience _audience = ModuleAudience.Unknown;
        private readonly Vault _permanentVault;
        private readonly TaskManager _taskManager;
        private readonly List<CustomDomainCommand> _commands;

        #endregion Dependencies

        #region IEKModule Methods and Properties

        public abstract ushort EventId { get; }
        public abstract string Key { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }

        public virtual ModuleAudience Audience
        {
            get => _audience;

            set => _audience = value;
        }

        public Vault PermanentVault => _permanentVault;

        protected TaskManager TaskManager => _taskManager;

        /// <inheritdoc cref="IEKModule.License" />
        public IApplicationLicense License { get; private set; }

        /// <inheritdoc cref="IEKModule.LicenseContent" />
        public ExtensionKit.Common.License LicenseContent
        {
            // Returns null when there is no license or the license has no content, so callers
            // never deserialize empty content.
            get
            {
                if (!(License?.HasContent ?? false))
                {
                    return null;
                }

                return License.Content<ExtensionKit.Common.License>();
            }
        }

        public TModuleConfig Config { get; protected set; }

        public List<CustomDomainCommand> Commands => _commands;

        public EnvironmentsConfiguration Environment { get; set; }

        public static EnvironmentAliasAndType[] SupportedEnvironments()
        {
            // Declares one environment alias, "CalendarAlias", and maps it to the
            // CalendarEnvironment type.
            return new[]
           {
                new EnvironmentAliasAndType("CalendarAlias", typeof(CalendarEnvironment)),
           };
        }

        /// <inheritdoc cref="IEKModule.Status" />
        public ModuleStatus Status
        {
            get
            {
                // Only these two license statuses count as valid. Any other status makes the
                // module Unavailable, whatever its content says.
                var validLicenseStatuses = new[] { (MFApplicationLicenseStatus)4, (MFApplicationLicenseStatus)7 };

                if (License == null ||
                    !validLicenseStatuses.Contains(License.LicenseStatus) ||
                    !Licensed())
                {
                    return ModuleStatus.Unavailable;
                }

                // A null Config counts as disabled, so a licensed module stays Disabled until
                // OnConfigUpdate supplies a configuration with Enabled set.
                if (!(Config?.Enabled ?? false))
                {
                    return ModuleStatus.Disabled;
                }

                return ModuleStatus.Enabled;
            }
        }

        /// <inheritdoc cref="IEKModule.ShowInVafDashboard" />
        public virtual bool ShowInVafDashboard => true;

        /// <inheritdoc cref="IEKModule.Licensed" />
        public virtual bool Licensed()
        {
            var licenseContent = LicenseContent;
            // When there is no license content, this falls back to an empty list, so the next
            // check returns false.
            var availableModules = licenseContent?.Modules ?? new List<string>();
            if (!availableModules.Any())
            {
                return false;
            }

            // The license's user type must be at least the module's Audience. For example, a
            // license type of 1 grants access to a module whose audience is 0 or 1, but not to one
            // whose audience is 2.
            if (LicenseContent == null || (int)LicenseContent.UserType < (int)Audience)
            {
                return false;
            }

            // The entry "All" grants every module. Otherwise the module's own Key must appear in
            // the license's module list.
            return availableModules.Contains("All") || availableModules.Contains(Key);
        }

        /// <inheritdoc cref="IEKModule.Enabled" />
        public bool Enabled => Status == ModuleStatus.Enabled;

        /// <inheritdoc cref="IEKModule.SetLicense" />
        public void SetLicense(IApplicationLicense license)
        {
            License = license;
        }

        /// <inheritdoc cref="IEKModule.Validate" />
        public virtual IEnumerable<ValidationFinding> Validate(TModuleConfig config)
        {
            var findings = new List<ValidationFinding>();

            // A module that is not Enabled, for reasons of license or configuration, returns no
            // findings, so its configuration is never checked.
            if (!Enabled)
            {
                return findings;
            }

            // Adds the attribute-based findings, and treats a null result as no findings.
            findings.AddRange(OptionallyRequiredAttribute.Validate(config, 0) ?? new List<ValidationFinding>());

            return findings;
        }

        /// <inheritdoc cref="IEKModule{TConfig, TAdvancedModuleSettings}.OnConfigUpdate" />
        public virtual void OnConfigUpdate(Vault vault, TModuleConfig oldConfig, TModuleConfig newConfig, EnvironmentsConfiguration env)
        {
            // An override that skips this base call leaves Config and Environment stale. Status,
            // Validate and the retry settings read both.
            Config = newConfig;
            Environment = env;
        }

        #endregion IEKModule Methods and Properties

        #region Extension Methods

        protected O ExecuteExtMethod<I, O>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            // Delegates to the string overload and then deserializes the JSON it returns into O.
            var res = this.ExecuteExtMethod(methodName, methodInput, objID, vault);
            return JsonConvert.DeserializeObject<O>(res);
        }

        protected string ExecuteExtMethod<I>(string methodName, I methodInput, ObjID objID, Vault vault)
        {
            // With no vault or no extension method operations, nothing runs and an empty string is
            // returned.
            if (vault?.ExtensionMethodOperations == null)
            {
                return string.Empty;
            }

            // These scoped properties attach the method name and object id to every log line
            // written inside the nested usings, and they are removed as each using ends.
            using (var methodNameScopedLogProperty = ScopeContext.PushProperty("ExtMethod", methodName))
            {
                using (var objToScopedLogProperty = ScopeContext.PushProperty("Obj", objID != null ? objID.TryGetObjIDString() : null))
                {
                    using (var operation = new Operation(_logger, "Extension method execution", LogLevel.Trace, LogLevel.Trace))
                    {
                        var methodInputJson = JsonConvert.SerializeObject(methodInput);

                        _logger.Trace("Executing extension method {ExtMethod} with input {ExtMethodInput}", methodName, methodInputJson);

                        var res = vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod(methodName, methodInputJson);

                        // Reached only when the vault call returns normally, so only successful
                        // executions are marked complete.
                        operation?.Complete();

                        return res;
                    }
                }
            }
        }

        #endregion Extension Methods

        #region COM retries

        /// <summary>
        /// The retry policy.
        /// </summary>
        private readonly Policy _policy;

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Generates the next retry <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="attempt">The current attempt count.</param>
        /// <returns>The next retry <see cref="TimeSpan"/>.</returns>
        private TimeSpan RetryGeneratorHandler(int attempt)
        {
            // The attempt number is not used, so every retry waits the same time. For example, a
            // RetryInterval of 2000 gives 2000 ms before each retry, and a missing config or
            // missing settings give 5000 ms.
            return TimeSpan.FromMilliseconds(Config?.AdvancedSettings?.RetryInterval ?? 5000);
        }

        /// <summary>
        /// Handles executing the retrying logic, and performs some logging.
        /// </summary>
        /// <param name="exc">The exception that was thrown during the action execution.</param>
        /// <param name="ts">The <see cref="TimeSpan"/> to the next trigger.</param>
        /// <param name="retry">The current retry count.</param>
        /// <param name="ctx">A reference to the action context object.</param>
        private void RetryOnExceptionHandler(Exception exc, TimeSpan ts, int retry, Context ctx)
        {
            var comException = exc as COMException;
            // COM exceptions are reduced to their trimmed message. Other exceptions use their
            // plain Message, and a null exception gives a null error.
            var error = comException != null ? comException.MessageTrimmed() : exc?.Message;

            // Picks the most detailed log template the context supports. Both keys give action and
            // object, Action alone gives the action, and otherwise only the error is logged. The
            // trailing period is removed because each template ends with its own.
            if (ctx != null && ctx.ContainsKey("Action") && ctx.ContainsKey("Obj"))
            {
                // The maximum shown is for logging only; here it defaults to 3 when the settings
                // are missing.
                _logger.Trace("Retry {Retry}/{MaxRetries} for action {Action} on object {Obj} after error: {Error}.", retry, Config?.AdvancedSettings?.NoOfRetries ?? 3, ctx["Action"], ctx["Obj"], error?.TrimEnd('.'));
                return;
            }

            if (ctx != null && ctx.ContainsKey("Action"))
            {
                _logger.Trace("Retry {Retry}/{MaxRetries} for action {Action} after error: {Error}.", retry, Config?.AdvancedSettings?.NoOfRetries ?? 3, ctx["Action"], error?.TrimEnd('.'));
                return;
            }

            _logger.Trace("Retry {Retry}/{MaxRetries} after error: {Error}.", retry, Config?.AdvancedSettings?.NoOfRetries ?? 3, error?.TrimEnd('.'));
        }

        public void Retry(ObjID objID, Action action)
        {
            // The keys "Obj" and "Action" match those that RetryOnExceptionHandler looks for. The
            // action name is the module Key followed by "Actions".
            var ctxData = new Dictionary<string, object>() { { "Obj", objID != null ? objID.TryGetObjIDString() : null }, { "Action", Key + "Actions" } };

            // With no policy configured, the action runs once, with no retries, and its exceptions
            // reach the caller. A null action does nothing.
            if (_policy == null)
            {
                _logger.Trace("COM retry policy is not configured.");
                action?.Invoke();
                return;
            }

            _policy.Execute((c) => { action?.Invoke(); }, ctxData);
        }

        public T Retry<T>(ObjID objID, Func<T> func)
        {
            // A null function returns default(T) without building a context or touching the
            // policy.
            if (func == null)
            {
                return default(T);
            }

            var ctxData = new Dictionary<string, object>() { { "Obj", objID != null ? objID.TryGetObjIDString() : null }, { "Action", Key + "Actions" } };

            if (_policy == null)
            {
                _logger.Trace("COM retry policy is not configured.");
                return func.Invoke();
            }

            // The policy runs the function, and the value it returns comes from the attempt that
            // succeeds.
            return _policy.Execute((c) => { return func.Invoke(); }, ctxData);
        }

        #endregion COM retries
    }
}
