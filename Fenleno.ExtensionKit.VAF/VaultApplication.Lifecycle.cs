using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// This is the main class of the vault application. 
    /// It's the entry point in each solution. It loads the configuration and instantiates all the modules.
    /// </summary>
    public partial class VaultApplication : 
        Fenleno.ExtensionKit.Common.ScheduledRules.VaultApplicationWithScheduledRules<Fenleno.ExtensionKit.VAF.Config.Configuration>
    {
        #region Install

        /// <summary>
        /// Application installation
        /// </summary>
        /// <remarks>
        /// The method gets invoked when the solution is installed. You can install instance-specific
        /// stuff here. Throw an exception in case of an error.
        /// </remarks>
        public override void Install(MFilesAPI.Vault vaultSrc)
        {

            // The JSchema licence is applied before the stored settings are updated, ahead of any
            // other install step.
            SetJSchemaLicense("JSchema.lic.zip");
            UpdateNamedValues(vaultSrc);
            // The base install runs only after the named values have been brought up to the
            // current version.
            base.Install(vaultSrc);
        }

        private void UpdateNamedValues(MFilesAPI.Vault vault)
        {
            // Settings are kept as a configuration named value under this fixed namespace, and the
            // configuration type is passed so the updater can handle values stored by earlier
            // versions.
            var configUpdate = new Fenleno.ExtensionKit.Common.Config.Tools.ConfigurationUpdate(
                               new Fenleno.ExtensionKit.Common.Config.Tools.NamedValueConfigurationStorage(
                                    vault, 
                                    MFilesAPI.MFNamedValueType.MFConfigurationValue, 
                                    "Fenleno.ExtensionKit.VAF.VaultApplication"), 
                                    typeof(Config.Configuration));

            // All three values are read before any write, so each write-back below uses what was
            // in storage when the install began.
            var oldVersion = configUpdate.GetVersionFromStorage();
            var oldConfigValue = configUpdate.GetConfigurationFromStorage();
            var oldSchema = configUpdate.GetSchemaFromStorage();
            // The schema is written back only when both a stored schema and a stored version
            // exist; otherwise the storage is left as it was.
            if (null != oldSchema && null != oldVersion)
            {
                configUpdate.SetSchemaToStorage(oldVersion, oldSchema);
            }

            // Without a stored version there is no starting point to update from, so a
            // configuration found without one is left untouched.
            if (null != oldConfigValue && null != oldVersion)
            {
                configUpdate.SetConfigurationToStorage(oldVersion, oldConfigValue);
                // The update starts from the version that was stored before this install, so it
                // must run before the version named value is overwritten further down.
                configUpdate.TryUpdateConfig(oldVersion, MFiles.VAF.Common.ApplicationDefinition.Version);
            }

            // This runs even when no stored configuration or schema exists, so a first install
            // still records the current version for the next update to compare against.
            configUpdate.TryUpdateVersionNamedValue(oldVersion, MFiles.VAF.Common.ApplicationDefinition.Version);
        }

        #endregion

        #region Application Definition
        /// <summary>
        /// Name of the solution
        /// </summary>
        public override string GetName(IConfigurationRequestContext context)
        {
            return ApplicationDefinition.Name;
        }

        /// <summary>
        /// Solution version
        /// </summary>
        public Version GetVersion()
        {
            return ApplicationDefinition.Version;
        }
        /// <summary>
        /// Copyright information
        /// </summary>
        public string GetCopyright()
        {
            return ApplicationDefinition.Copyright;
        }

        /// <summary>
        /// Publisher information
        /// </summary>
        public string GetPublisher()
        {
            return ApplicationDefinition.Publisher;
        }

        /// <summary>
        /// Minimum required M-Files version
        /// </summary>
        public Version GetRequiredMFilesVersion()
        {
            return ApplicationDefinition.RequiredMFilesVersion;
        }

        /// <summary>
        /// Solution description
        /// </summary>
        public string GetDescription()
        {
            return ApplicationDefinition.Description;
        }
        #endregion

        #region Validation
        
        /// <summary>
        /// Validates all metadata definition classes in the binary.
        /// </summary>
        /// <param name="vault">Connection to the vault.</param>
        /// <returns></returns>
        protected override ValidationResultBase ValidateMetadataStructure(MFilesAPI.Vault vault)
        {
            // A final result which groups all the results from individual validations.
            ValidationResultBase result = new ValidationResultForValidation();
            
            // Validate the "root" items.
            if (this.MetadataStructureValidator != null)
                this.MetadataStructureValidator.ValidateItem(vault, base.GetType().FullName, this, result, null, base.ValidationRecursionLimit);

            // Loop through the types which are defined in the assembly
            // and validate them, so we get all their structured item aliases too.
            foreach (var type in MFUtils.GetLoadableTypes(this.GetType().Assembly)?.Where(nt =>
                nt != null
                // skip compiler-generated items 
                && !nt.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)
                // skip nested types
                && !nt.IsNested 
                ) ?? new List<Type>())
            {
                // These null checks repeat the filter in the query, so a type that gets through is
                // still never passed on as null.
                if (type == null)
                    continue;
                if (this.MetadataStructureValidator == null)
                    continue;
                this.MetadataStructureValidator.ValidateItem(vault, type.FullName, type, result, null, base.ValidationRecursionLimit);
            }

            // The grouped result is returned even when no validator is set, in which case it holds
            // no findings.
            return result;
        }

        /// <summary>
        /// Validates the attributes of the configuration.
        /// </summary>
        /// <param name="vault">Connection to the vault.</param>
        /// <param name="config">The configuration object to validate.</param>
        /// <param name="result">The validation results.</param>
        /// <returns>True if configuration was valid, false otherwise.</returns>
        protected override bool ValidateConfigurationAttributes(
            MFilesAPI.Vault vault,
            Fenleno.ExtensionKit.VAF.Config.Configuration config,
            out ValidationResultForValidation result)
        {
            result = new ValidationResultForValidation();

            // When there is no validator, the configuration is reported as valid and the result
            // stays empty.
            if (this.MetadataStructureValidator is null)
				return true;

            // Validate the configuration object itself.
            var success = this.MetadataStructureValidator.ValidateItem(vault, this.GetID(), config, result, null, base.ValidationRecursionLimit);

            // Loop through all of the types in the assembly.
            foreach (var type in MFUtils.GetLoadableTypes(this.GetType().Assembly) ?? new List<Type>())
            {
                // Compiler-generated and nested types are skipped, the same filter used for the
                // metadata structure check above.
                if (type == null || type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false) || type.IsNested)
                    continue;

                if (this.MetadataStructureValidator is null)
					continue;

                // Every type is still validated after a failure, so all findings are collected,
                // and the && keeps success false once any item fails.
                success = this.MetadataStructureValidator.ValidateItem(vault, type.FullName, type, result, null, base.ValidationRecursionLimit) && success;
            }

            return success;
        }
        #endregion

        #region Application initialization

        /// <summary>
        /// Permanent vault-bound connection has been opened.
        /// </summary>
        /// <param name="vaultPersistent">The permanent vault-bound connection.</param>
        /// <remarks>
        /// This is a suitable place to initialize your solution.
        /// </remarks>
        public override void StartOperations(MFilesAPI.Vault vaultPersistent)
        {
            try
            {
                // An error from the base startup is logged as a warning and not rethrown, so the
                // call returns normally even when startup fails.
                base.StartOperations(vaultPersistent);
                logger.Info("Started application.");
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error starting application.");
            }
        }

        /// <summary>
        /// The standard initialization operations.
        /// </summary>
        protected override void StartApplication()
        {
            Serilog.Log.Logger = new Serilog.LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(new NLogSink()).CreateLogger();
            base.StartApplication();
            SetAsposeLicense("Aspose.Total.lic.zip");
            // The same licence is applied here again because installation and startup are separate
            // paths, and startup does not run the install code.
            SetJSchemaLicense("JSchema.lic.zip");
            // Licences and licence evaluation come before the task queues and modules, which are
            // set up afterwards.
            EvaluateLicense(PermanentVault);
            // Passing null means there is no previous configuration, so the queues are built from
            // the current one alone.
            UpdateTaskQueues(null);
            // Modules are created last, after the base startup and the licence steps have run.
            InitializeModules();
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Custom validation of the configuration.
        /// </summary>
        /// <remarks>
        /// <para>Use this method in cases where the built-in validation does not catch all your
        /// needs for validation.</para>
        /// <para>This method is invoked after the configuration has been loaded and the built-in
        /// validations have been executed.</para>
        /// </remarks>
        /// <param name="vault">A vault connection.</param>
        /// <param name="config">The configuration to validate.</param>
        /// <returns>A collection of validation findings.</returns>
        protected override IEnumerable<MFiles.VAF.Configuration.ValidationFinding> CustomValidation(
            MFilesAPI.Vault vault,
            Fenleno.ExtensionKit.VAF.Config.Configuration config)
        {
            // A null configuration is swapped for a default one, so the base and module checks
            // never get null.
            config = config ?? new Fenleno.ExtensionKit.VAF.Config.Configuration();
            List<ValidationFinding> findings = 
                base.CustomValidation(vault, config)?.ToList()
                ?? new List<ValidationFinding>();
            // Module findings are appended after the base findings, and a null result from the
            // modules adds nothing.
            findings.AddRange(ValidateModules(config) ?? new List<ValidationFinding>());
            return findings;
        }

        /// <summary>
        /// Gets invoked when the configuration has been updated and it has been read in from the data file.
        /// </summary>
        /// <param name="oldConfiguration">The old configuration.</param>
        /// <param name="isValid">Is the configuration valid?</param>
        /// <param name="updateExternals">Is an update to all external systems needed?</param>
        protected override void OnConfigurationUpdated(Fenleno.ExtensionKit.VAF.Config.Configuration oldConfiguration, bool isValid, bool updateExternals)
        {
            using (var op = new Fenleno.ExtensionKit.Common.Config.Common.Logging.Operation(logger, "Configuration update", NLog.LogLevel.Debug, NLog.LogLevel.Trace))
            {
                base.OnConfigurationUpdated(oldConfiguration, isValid, updateExternals);
                // Modules are updated before the task queues, and both receive the old
                // configuration so they can compare it with the new one.
                UpdateModules(oldConfiguration);
                OnConfigUpdate(PermanentVault, Configuration, oldConfiguration);
                UpdateTaskQueues(oldConfiguration);
                // The operation is marked complete only when every step above succeeds; an
                // exception skips this line.
                op.Complete();
            }
        }
        #endregion

        #region Extension Methods

        /// <summary>
        /// Gate to prevent useless event handler processing.
        /// </summary>
        /// <param name="env">The event handler environment.</param>
        /// <returns></returns>
        private bool React(MFiles.VAF.Common.EventHandlerEnvironment env)
        {
            if (env == null)
                return false;

            // The configuration and its advanced settings are filled with defaults so the check
            // below never reads a null.
            this.Configuration = this.Configuration ?? new Fenleno.ExtensionKit.VAF.Config.Configuration();
            this.Configuration.AdvancedSettings = 
                this.Configuration.AdvancedSettings ?? new Fenleno.ExtensionKit.VAF.Config.AdvancedSettings();

            // System-generated events...
            if (env.CurrentUserID < 0)
            {
                // A negative user ID marks a system-generated event, and such events are handled
                // only when the advanced settings allow it.
                if (false == this.Configuration.AdvancedSettings.ReactToSystemGeneratedEvents)
                    return false;
            }

            // All other events, including those from ordinary users, are always let through.
            return true;
        }

        #region AutoProperties

        /// <summary>
        /// The module is created through Enrich with no existing module, so building it goes
        /// through the same wrapper as the calls that use it.
        /// </summary>
        private void InitializeAutoPropertiesModule() =>
            Enrich(null, CreateAutoPropertiesModule);

        /// <summary>
        /// Update the AutoPropertiesModule when the configurations value changes
        /// </summary>
        /// <param name="old"></param>
        /// <param name="new"></param>
        public void UpdateAutoPropertiesModule(Config.Configuration old, Config.Configuration @new) =>
            TryEnrich(AutoPropertiesModule, () => AutoPropertiesModule_OnConfigUpdate(old, @new),
                    $"There was an error updating module configuration.");

        /// <summary>
        /// Validates the configuration of the AutoPropertiesModule
        /// </summary>
        /// <param name="config">configuration to be validated</param>
        /// <returns></returns>
        public IEnumerable<ValidationFinding> ValidateAutoPropertiesModule(Config.Configuration config) =>
            TryEnrich(AutoPropertiesModule, () => AutoPropertiesModule_ValidateConfig(config),
                    $"There was an error validating module configuration.");

        /// <summary>
        /// MacroPropertiesRule extension method.
        /// </summary>
        /// <param name="env">The event handler environment.</param>
        [VaultExtensionMethod("MacroPropertiesRule",
            RequiredVaultAccess = MFilesAPI.MFVaultAccess.MFVaultAccessNone)]
        public string MacroPropertiesRuleExtensionMethod(MFiles.VAF.Common.EventHandlerEnvironment env) =>
            Enrich(AutoPropertiesModule, () =>
                AutoPropertiesModule.PopulateProperties(env));

        /// <summary>
        /// The event is skipped when React rejects it, or when the module was never created or is
        /// turned off.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddFile)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddShortcutFile)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddFolder)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterAddReferencedFolder)]
        public void MacroPropertiesEventHandler(MFiles.VAF.Common.EventHandlerEnvironment env)
        {
            if (!React(env))
                return;

            if (AutoPropertiesModule is null || !AutoPropertiesModule.Enabled)
                return;

            // A null AutoProperties section passes null rules to the module instead of throwing
            // here.
            AutoPropertiesModule.ExecuteInEventHandler(
                env.ObjVerEx,
                Configuration.AutoProperties?.Rules,
                env.CurrentUserID);
        }
        #endregion

        #endregion
    }
}
