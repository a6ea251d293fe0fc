/*
 * Connects the SQL integration, HTTP integration, vault-to-vault sync and versioning modules to
 * the M-Files vault application, and sends vault events on to many modules. Initialize, update and
 * validate calls for each module go through Enrich or TryEnrich. The update and validate calls
 * pass the current module instance, while the initialize calls pass null and a startup delegate.
 * Each per-module event handler returns early when there is no object version, when React(env)
 * declines, or when the module instance is null. Otherwise it hands the permanent vault, the
 * module's configuration section and the event details to that module's EventHandler. Three
 * handlers for check-in, delete and destroy run a fixed list of per-module calls against the same
 * environment, one after another.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;

using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.EventHandling;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.EventHandling;

using AutoNumberingProperties = Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using AutoProperties = Fenleno.ExtensionKit.Modules.AutoProperties;
using AutoStateTransition = Fenleno.ExtensionKit.Modules.AutoStateTransition;
using DataTransfer = Fenleno.ExtensionKit.Modules.DataTransfer;
using DocumentProcessing = Fenleno.ExtensionKit.Modules.DocumentProcessing;
using EmailNotifications = Fenleno.ExtensionKit.Modules.EmailNotifications;
using ExcelIntegration = Fenleno.ExtensionKit.Modules.ExcelIntegration;
using ExcelWriter = Fenleno.ExtensionKit.Modules.ExcelWriter;
using ExtendedAssignments = Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using ExtendedObjectTemplates = Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using ExtendedPermissions = Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using ExtendedReporting = Fenleno.ExtensionKit.Modules.ExtendedReporting;
using ExtensionMethods = Fenleno.ExtensionKit.Modules.ExtensionMethods;
using HttpIntegration = Fenleno.ExtensionKit.Modules.HttpIntegration;
using ObjectCreator = Fenleno.ExtensionKit.Modules.ObjectCreator;
using Orchestrator = Fenleno.ExtensionKit.Modules.Orchestrator;
using PropertyBuilder = Fenleno.ExtensionKit.Modules.PropertyBuilder;
using PropertyCalculations = Fenleno.ExtensionKit.Modules.PropertyCalculations;
using PropertyOperations = Fenleno.ExtensionKit.Modules.PropertyOperations;
using SqlIntegration = Fenleno.ExtensionKit.Modules.SqlIntegration;
using Validator = Fenleno.ExtensionKit.Modules.Validator;
using Versioning = Fenleno.ExtensionKit.Modules.Versioning;
using VaultToVaultSync = Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using WordIntegration = Fenleno.ExtensionKit.Modules.WordIntegration;
using WordWriter = Fenleno.ExtensionKit.Modules.WordWriter;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// The vault application class.
    /// </summary>
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        #region SqlIntegrationModule
        /// <summary>
        /// Returns the findings produced inside TryEnrich, which is given the module and an error
        /// message. Only the SqlIntegration section is validated, and it becomes null when config
        /// itself is null.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateSqlIntegrationModule(Config.Configuration config)
        {
            return this.TryEnrich(SqlIntegrationModule, () =>
            {
                return SqlIntegrationModule.Validate(config?.SqlIntegration);
            }, "There was an error validating module configuration.");
        }

        /// <summary>
        /// Uses the same guard chain as the other module handlers here: object version, then React,
        /// then module instance. The cheap null check runs before React is consulted.
        /// </summary>
        private void SqlIntegrationEventHandler(EventHandlerEnvironment env)
        {
            if (env?.ObjVerEx == null)
                return;

            // When React(env) returns false, the event is dropped for this module without any
            // module code being called.
            if (!React(env))
                return;

            if (SqlIntegrationModule == null)
                return;

            // Configuration?.SqlIntegration can be null, and the module then receives null. The
            // transaction is passed as its DisplayValue text, not as the typed value.
            SqlIntegrationModule.EventHandler(PermanentVault, Configuration?.SqlIntegration, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID.DisplayValue, env.EventType);
        }
        #endregion

        #region HttpIntegrationModule
        /// <summary>
        /// Passes no module instance to Enrich, only the module type as the type argument. The
        /// delegate returns whatever HttpIntegrationModule_Startup yields.
        /// </summary>
        public void InitializeHttpIntegrationModule()
        {
            Enrich<HttpIntegration.HttpIntegrationModule>
            (
                null,
                () =>
                {
                    return HttpIntegrationModule_Startup();
                }
            );
        }

        /// <summary>
        /// Unlike the sync and versioning updates, this passes the whole application and both
        /// complete configurations rather than per-module sections and environments.
        /// </summary>
        public void UpdateHttpIntegrationModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(HttpIntegrationModule, () =>
            {
                HttpIntegrationModule.Update(this, old, @new);
            }, "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateHttpIntegrationModule(Config.Configuration config)
        {
            return this.TryEnrich(HttpIntegrationModule, () =>
            {
                // Receives the entire configuration object, not a HttpIntegration section, so a
                // null config reaches the module unchanged.
                return HttpIntegrationModule.Validate(config);
            }, "There was an error validating module configuration.");
        }

        private void HttpIntegrationEventHandler(EventHandlerEnvironment env)
        {
            if (env?.ObjVerEx == null)
                return;

            if (!React(env))
                return;

            if (HttpIntegrationModule == null)
                return;

            // The module receives its own section of the live Configuration, not a snapshot taken
            // when the event fired.
            HttpIntegrationModule.EventHandler(PermanentVault, Configuration?.HttpIntegration, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID.DisplayValue, env.EventType);
        }
        #endregion

        #region VaultToVaultSyncModule
        /// <summary>
        /// Follows the same startup pattern as the HTTP module: a null instance, the module type,
        /// and a delegate returning the startup result.
        /// </summary>
        public void InitializeVaultToVaultSyncModule()
        {
            Enrich<VaultToVaultSync.VaultToVaultSyncModule>
            (
                null,
                () =>
                {
                    return VaultToVaultSyncModule_Startup();
                }
            );
        }

        public void UpdateVaultToVaultSyncModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(VaultToVaultSyncModule, () =>
            {
                // Gives the module its old and new sections plus the new Environments. If old is
                // null, the old section passed is null as well, so the module sees a first-time
                // setup.
                VaultToVaultSyncModule.OnConfigUpdate(PermanentVault, old?.VaultToVaultSync, @new?.VaultToVaultSync, @new?.Environments);
            }, "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateVaultToVaultSyncModule(Config.Configuration config)
        {
            return this.TryEnrich(VaultToVaultSyncModule, () =>
            {
                // Validates only the VaultToVaultSync section, which is null when config is null.
                return VaultToVaultSyncModule.Validate(config?.VaultToVaultSync);
            }, "There was an error validating module configuration.");
        }

        private void VaultToVaultSyncEventHandler(EventHandlerEnvironment env)
        {
            if (env?.ObjVerEx == null)
                return;

            if (!React(env))
                return;

            if (VaultToVaultSyncModule == null)
                return;

            // The same delegation as the other handlers, with the VaultToVaultSync section of the
            // current configuration.
            VaultToVaultSyncModule.EventHandler(PermanentVault, Configuration?.VaultToVaultSync, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID.DisplayValue, env.EventType);
        }
        #endregion

        #region VersioningModule
        public void InitializeVersioningModule()
        {
            // The module type is written fully qualified here, although the Versioning alias would
            // resolve to the same namespace.
            Enrich<Fenleno.ExtensionKit.Modules.Versioning.VersioningModule>
            (
                null,
                () =>
                {
                    return VersioningModule_Startup();
                }
            );
        }

        public void UpdateVersioningModule(Config.Configuration old, Config.Configuration @new)
        {
            TryEnrich(VersioningModule, () =>
            {
                // Same shape as the sync update: old and new Versioning sections plus the new
                // Environments, each null-propagated from its configuration.
                VersioningModule.OnConfigUpdate(PermanentVault, old?.Versioning, @new?.Versioning, @new?.Environments);
            }, "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateVersioningModule(Config.Configuration config)
        {
            return this.TryEnrich(VersioningModule, () =>
            {
                return VersioningModule.Validate(config?.Versioning);
            }, "There was an error validating module configuration.");
        }

        /// <summary>
        /// This handler is registered directly for object creation, the versioning-required check,
        /// and advanced property and file events on the built-in class, version and document types.
        /// It has no attribute for the before-check-in event, where it runs only through the
        /// fan-out below.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterIsVersioningRequired)]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefSetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefClassType", Event = "SetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefSetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefVersion", Event = "SetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefGetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefClassType", Event = "GetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerPropertyDefGetRegularOrNameOrTitlePropertyValue, Class = "MFBuiltInPropertyDefVersion", Event = "GetRegularOrNameOrTitlePropertyValue")]
        [EventHandler(MFEventHandlerType.MFAdvancedEventHandlerObjectFileAddNewFileFromExplorer, Class = "MFBuiltInObjectTypeDocument", Event = "AddNewFileFromExplorer")]
        public void VersioningEventHandler(EventHandlerEnvironment env)
        {
            // Advanced events that carry no object version end here without reaching the module.
            if (env?.ObjVerEx == null)
                return;

            if (!React(env))
                return;

            if (VersioningModule == null)
                return;

            VersioningModule.EventHandler(PermanentVault, Configuration?.Versioning, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID.DisplayValue, env.EventType);
        }
        #endregion

        /// <summary>
        /// One vault event runs about twenty module hooks in the listed order, each through its own
        /// Enrich call with the same env. Moving a line changes which module sees the object first.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)]
        public void BeforeCheckInChangesFinalizeEventHandlerWithEnrichment(EventHandlerEnvironment env)
        {
            Enrich(OrchestratorModule, () => OrchestratorEventHandler(env));
            Enrich(PropertyCalculationsModule, () => CalculatePropertiesOnChangeCreateEventHandler(env));
            // AutoProperties, AutoNumberingProperties and PropertyBuilder are called on the module
            // itself instead of through a local handler with the null and React guards.
            Enrich(AutoPropertiesModule, () => AutoPropertiesModule.BeforeCheckInEventHandler(env));
            Enrich(AutoNumberingPropertiesModule, () => AutoNumberingPropertiesModule.BeforeCheckInEventHandler(env));
            // Versioning joins the before-check-in event only through this call, because its
            // attributes above do not list that event.
            Enrich(VersioningModule, () => VersioningEventHandler(env));
            Enrich(ExtendedPermissionsModule, () => ExtendedPermissionsEventHandler(env));
            Enrich(DocumentProcessingModule, () => DocumentProcessingEventHandler(env));
            Enrich(ObjectCreatorModule, () => ObjectCreatorEventHandler(env));
            Enrich(ValidatorModule, () => ValidatorEventHandler(env));
            Enrich(PropertyBuilderModule, () => PropertyBuilderModule.BeforeCheckInEventHandler(env));
            Enrich(SqlIntegrationModule, () => SqlIntegrationEventHandler(env));
            Enrich(HttpIntegrationModule, () => HttpIntegrationEventHandler(env));
            Enrich(ExtendedReportingModule, () => ExtendedReportingEventHandler(env));
            Enrich(EmailNotificationsModule, () => EmailNotificationsEventHandler(env));
            Enrich(VaultToVaultSyncModule, () => VaultToVaultSyncEventHandler(env));
            Enrich(DataTransferModule, () => DataTransferEventHandler(env));
            Enrich(ExcelIntegrationModule, () => ExcelIntegrationEventHandler(env));
            Enrich(WordIntegrationModule, () => WordIntegrationEventHandler(env));
            Enrich(ExcelWriterModule, () => ExcelWriterEventHandler(env));
            Enrich(WordWriterModule, () => WordWriterEventHandler(env));
        }

        /// <summary>
        /// Registered for the same event as VersioningEventHandler, which already handles
        /// object-creation finalize; this method adds nothing to that event.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        public void AfterCreateNewObjectFinalize(EventHandlerEnvironment env)
        {
            // Changes made during creation pass through the check-in handlers above; the extended
            // object templates module has its own handler registered for this event.
        }

        /// <summary>
        /// Runs after a check-in completes, a separate point from the before-check-in fan-out
        /// above.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        public void AfterCheckInChangesFinalizeEventHandlerWithEnrichment(EventHandlerEnvironment env)
        {
            // Excel integration runs both before and after check-in, so its handler sees the same
            // object at both points.
            Enrich(ExcelIntegrationModule, () => ExcelIntegrationEventHandler(env));
            Enrich(AutoStateTransitionModule, () => AutoStateTransitionEventHandler(env));
            // Property operations are reached through CopyPropertiesEventHandler; this module has
            // no before-check-in call.
            Enrich(PropertyOperationsModule, () => CopyPropertiesEventHandler(env));
        }

        /// <summary>
        /// Deletion and destruction share this one list, so each module listed here runs for both
        /// events with the same env.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeDeleteObject)]
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeDestroyObject)]
        public void OnDeleteEventHandlerWithEnrichment(EventHandlerEnvironment env)
        {
            Enrich(ExtensionMethodsModule, () => ExtensionMethodsEventHandler(env));
            Enrich(SqlIntegrationModule, () => SqlIntegrationEventHandler(env));
            Enrich(HttpIntegrationModule, () => HttpIntegrationEventHandler(env));
            Enrich(VaultToVaultSyncModule, () => VaultToVaultSyncEventHandler(env));
            Enrich(ValidatorModule, () => ValidatorEventHandler(env));
        }
    }
}
