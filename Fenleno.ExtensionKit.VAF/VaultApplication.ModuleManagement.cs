/*
 * Holds the static references to every extension module, creates and refreshes them in a fixed
 * order, and connects the extended-assignments module to vault events and configuration checks. A
 * configuration change reaches each module through an Update method that receives both the
 * previous and the current configuration, and validation returns the module's findings. Event
 * handlers come in pairs: a wrapper limited to the assignment object type runs the general handler
 * inside Enrich, while the general handler is also registered for all object types. Each general
 * handler checks React and a null module before calling the module. The module references are
 * static, so every instance of the application and any other class share the same modules.
 */
using Fenleno.ExtensionKit.Common.AbstractModules;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.VAF.Orchestrator;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using MFiles.VAF.Common;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.ExtensionMethods;
using Fenleno.ExtensionKit.VAF.HttpIntegration;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        #region "Update Configurations"

        /// <summary>
        /// Both configurations are read through null-conditional access, so a missing previous
        /// configuration (old is null) reaches the module as a null section instead of throwing.
        /// Environments come only from the new configuration, so the module always resolves them
        /// against current settings. The call runs inside TryEnrich along with the module and the
        /// message text.
        /// </summary>
        public void UpdateExtendedAssignmentsModule(Configuration old, Configuration @new)
        {
            TryEnrich(AssignmentsModule, () =>
            {
                AssignmentsModule.OnConfigUpdate(PermanentVault, old?.ExtendedAssignments, @new?.ExtendedAssignments, @new?.Environments);
            }, "There was an error updating module configuration.");
        }

        #endregion

        #region "Validate Configurations"

        /// <summary>
        /// A null configuration reaches Validate as a null section, so the module decides what that
        /// means.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateExtendedAssignmentsModule(Configuration config)
        {
            return TryEnrich<IEnumerable<ValidationFinding>>(AssignmentsModule, () =>
            {
                // ToArray forces any deferred LINQ evaluation to finish here, inside the TryEnrich
                // wrapper. Without it, the validation would run later, when the caller enumerates
                // the result outside the wrapper.
                return AssignmentsModule.Validate(config?.ExtendedAssignments).ToArray();
            }, "There was an error validating module configuration.");
        }

        #endregion

        #region "Event handlers"

        /// <summary>
        /// The ObjectType filter limits this registration to assignment objects after check-out.
        /// The work is delegated to the general handler below and runs inside Enrich with the
        /// assignments module.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOut, ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeAssignment)]
        public void AssignmentsEventHandlerWithEnrichment(EventHandlerEnvironment env)
        {
            Enrich(AssignmentsModule, () =>
            {
                AssignmentsEventHandler(env);
            });
        }

        /// <summary>
        /// These six registrations carry no ObjectType, so the handler fires for objects of every
        /// type, not only assignments. For example, finalizing a new document runs it twice, once
        /// before and once after the finalize step.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerBeforeCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCreateNewObjectFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckOutFinalize)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChanges)]
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterUndoCheckOutFinalize)]
        public void AssignmentsEventHandler(EventHandlerEnvironment env)
        {
            // React is checked first, so an event it rejects returns before the module is touched.
            if (!React(env)) return;
            // The static reference is copied into a local. That way the null check and the call
            // use the same object, even if the static property is reassigned in between.
            var module = AssignmentsModule;
            // The module is null until it has been assigned, so events that arrive before then are
            // ignored rather than throwing.
            if (module == null) return;
            module.RefreshAssignmentCompletions(env);
        }

        /// <summary>
        /// This is the assignment-only counterpart for the check-in finalize event. It runs the
        /// general check-in handler inside Enrich with the assignments module.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize, ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeAssignment)]
        public void AssignmentsEventHandlerAfterCheckinWithEnrichment(EventHandlerEnvironment env)
        {
            Enrich(AssignmentsModule, () =>
            {
                AssignmentsEventHandlerAfterCheckin(env);
            });
        }

        /// <summary>
        /// With no ObjectType, this also fires for objects of any type after check-in is finalized.
        /// It follows the same React, local copy and null-check sequence as the handler above.
        /// </summary>
        [EventHandler(MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)]
        public void AssignmentsEventHandlerAfterCheckin(EventHandlerEnvironment env)
        {
            if (!React(env)) return;
            var module = AssignmentsModule;
            if (module == null) return;
            module.AddAssignmentCompletionOnSource(env);
        }

        #endregion

        #region "Modules"

        /// <summary>
        /// Each module property is static and wraps a backing field declared elsewhere in this
        /// partial class. Assigning a value replaces the module for all handlers at once.
        /// </summary>
        public static OrchestratorModule OrchestratorModule
        {
            get { return _orchestratorModule; }
            set { _orchestratorModule = value; }
        }

        public static EmailNotificationsModule EmailNotificationsModule
        {
            get { return _emailNotificationsModule; }
            // Before the reference is replaced, the previous module's incoming mail server is
            // stopped, so two servers never run side by side. If there was no previous module or
            // it has no server, the null-conditional calls do nothing. Reassigning the same
            // instance still stops its server.
            set { _emailNotificationsModule?.IncomingMailServer?.Stop(); _emailNotificationsModule = value; }
        }

        /// <summary>
        /// The assignment event handlers above read this property on every event and accept a null
        /// value.
        /// </summary>
        public static ExtendedAssignmentsModule AssignmentsModule
        {
            get { return _extendedAssignmentsModule; }
            set { _extendedAssignmentsModule = value; }
        }

        public static PropertyCalculationsModule PropertyCalculationsModule
        {
            get { return _propertyCalculationsModule; }
            set { _propertyCalculationsModule = value; }
        }

        public static PropertyOperationsModule PropertyOperationsModule
        {
            get { return _propertyOperationsModule; }
            set { _propertyOperationsModule = value; }
        }

        public static DocumentProcessingModule DocumentProcessingModule
        {
            get { return _documentProcessingModule; }
            set { _documentProcessingModule = value; }
        }

        public static AutoStateTransitionModule AutoStateTransitionModule
        {
            get { return _autoStateTransitionModule; }
            set { _autoStateTransitionModule = value; }
        }

        public static AutoPropertiesModule AutoPropertiesModule
        {
            get { return _autoPropertiesModule; }
            set { _autoPropertiesModule = value; }
        }

        public static AutoNumberingPropertiesModule AutoNumberingPropertiesModule
        {
            get { return _autoNumberingPropertiesModule; }
            set { _autoNumberingPropertiesModule = value; }
        }

        public static ObjectCreatorModule ObjectCreatorModule
        {
            get { return _objectCreatorModule; }
            set { _objectCreatorModule = value; }
        }

        public static PropertyBuilderModule PropertyBuilderModule
        {
            get { return _propertyBuilderModule; }
            set { _propertyBuilderModule = value; }
        }

        public static ValidatorModule ValidatorModule
        {
            get { return _validatorModule; }
            set { _validatorModule = value; }
        }

        public static ExtendedObjectTemplatesModule ExtendedObjectTemplatesModule
        {
            get { return _extendedObjectTemplatesModule; }
            set { _extendedObjectTemplatesModule = value; }
        }

        public static ExtendedPermissionsModule ExtendedPermissionsModule
        {
            get { return _extendedPermissionsModule; }
            set { _extendedPermissionsModule = value; }
        }

        public static SqlIntegrationModule SqlIntegrationModule
        {
            get { return _sqlIntegrationModule; }
            set { _sqlIntegrationModule = value; }
        }

        public static ExtensionMethodsModule ExtensionMethodsModule
        {
            get { return _extensionMethodsModule; }
            set { _extensionMethodsModule = value; }
        }

        public static HttpIntegrationModule HttpIntegrationModule
        {
            get { return _httpIntegrationModule; }
            set { _httpIntegrationModule = value; }
        }

        public static ExcelIntegrationModule ExcelIntegrationModule
        {
            get { return _excelIntegrationModule; }
            set { _excelIntegrationModule = value; }
        }

        public static ExcelWriterModule ExcelWriterModule
        {
            get { return _excelWriterModule; }
            set { _excelWriterModule = value; }
        }

        public static WordIntegrationModule WordIntegrationModule
        {
            get { return _wordIntegrationModule; }
            set { _wordIntegrationModule = value; }
        }

        public static WordWriterModule WordWriterModule
        {
            get { return _wordWriterModule; }
            set { _wordWriterModule = value; }
        }

        public static ExtendedReportingModule ExtendedReportingModule
        {
            get { return _extendedReportingModule; }
            set { _extendedReportingModule = value; }
        }

        public static VersioningModule VersioningModule
        {
            get { return _versioningModule; }
            set { _versioningModule = value; }
        }

        public static DataTransferModule DataTransferModule
        {
            get { return _dataTransferModule; }
            set { _dataTransferModule = value; }
        }

        public static VaultToVaultSyncModule VaultToVaultSyncModule
        {
            get { return _vaultToVaultSyncModule; }
            set { _vaultToVaultSyncModule = value; }
        }

        #endregion

        #region "Module management"

        /// <summary>
        /// Each module is initialized in this fixed sequence, starting with the orchestrator and
        /// email notifications. The whole pass is timed by an Operation that logs at Debug and
        /// Trace levels.
        /// </summary>
        private void InitializeModules()
        {
            using (var op = new Operation(_logger, "Initialization of all modules", LogLevel.Debug, LogLevel.Trace))
            {
                // These calls run one after another with no guard between them. If one initializer
                // throws, the remaining modules are not initialized in this pass.
                InitializeOrchestratorModule();
                InitializeEmailNotificationsModule();
                InitializeExtendedAssignmentsModule();
                InitializePropertyCalculationsModule();
                InitializePropertyOperationsModule();
                InitializeDocumentProcessingModule();
                InitializeAutoStateTransitionModule();
                InitializeAutoPropertiesModule();
                InitializeAutoNumberingPropertiesModule();
                InitializeObjectCreatorModule();
                InitializePropertyBuilderModule();
                InitializeValidatorModule();
                InitializeExtendedObjectTemplatesModule();
                InitializeExtendedPermissionsModule();
                InitializeSqlIntegrationModule();
                InitializeExtensionMethodsModule();
                InitializeHttpIntegrationModule();
                InitializeExcelIntegrationModule();
                InitializeExcelWriterModule();
                InitializeWordIntegrationModule();
                InitializeWordWriterModule();
                InitializeExtendedReportingModule();
                InitializeVersioningModule();
                InitializeDataTransferModule();
                InitializeVaultToVaultSyncModule();
                // Complete is reached only after every initializer has returned. If an exception
                // occurs, the using block disposes the operation without completing it.
                op.Complete();
            }
        }

        /// <summary>
        /// Only the previous configuration is passed in. The new one is read from the Configuration
        /// property, which must already hold the updated values when this runs.
        /// </summary>
        private void UpdateModules(Configuration old)
        {
            using (var op = new Operation(_logger, "Update of all modules", LogLevel.Debug, LogLevel.Trace))
            {
                // Every module's update receives the same old and current pair. The order matches
                // initialization except that the property builder is updated before the object
                // creator, while initialization creates the object creator first.
                UpdateOrchestratorModule(old, Configuration);
                UpdateEmailNotificationsModule(old, Configuration);
                UpdateExtendedAssignmentsModule(old, Configuration);
                UpdatePropertyCalculationsModule(old, Configuration);
                UpdatePropertyOperationsModule(old, Configuration);
                UpdateDocumentProcessingModule(old, Configuration);
                UpdateAutoStateTransitionModule(old, Configuration);
                UpdateAutoPropertiesModule(old, Configuration);
                UpdateAutoNumberingPropertiesModule(old, Configuration);
                UpdatePropertyBuilderModule(old, Configuration);
                UpdateObjectCreatorModule(old, Configuration);
                UpdateValidatorModule(old, Configuration);
                UpdateExtendedObjectTemplatesModule(old, Configuration);
                UpdateExtendedPermissionsModule(old, Configuration);
                UpdateSqlIntegrationModule(old, Configuration);
                UpdateExtensionMethodsModule(old, Configuration);
                UpdateHttpIntegrationModule(old, Configuration);
                UpdateExcelIntegrationModule(old, Configuration);
                UpdateExcelWriterModule(old, Configuration);
                UpdateWordIntegrationModule(old, Configuration);
                UpdateWordWriterModule(old, Configuration);
                UpdateExtendedReportingModule(old, Configuration);
                UpdateVersioningModule(old, Configuration);
                UpdateDataTransferModule(old, Configuration);
                UpdateVaultToVaultSyncModule(old, Configuration);
                // As with initialization, completion is recorded only when all updates return
                // without an exception.
                op.Complete();
            }
        }

        #endregion

    }
}
