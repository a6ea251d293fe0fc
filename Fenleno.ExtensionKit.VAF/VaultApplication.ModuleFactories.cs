/*
 * Builds and wires the vault application's feature modules, and handles Word Writer startup,
 * configuration changes, validation and vault events. Each factory method builds one module from
 * the license, that module's configuration section, the shared Environments list, the
 * application's full type name, the permanent vault and the task manager, then stores it in a
 * property and returns it. Word Writer events pass through a chain of early exits before the
 * file's embedded metadata is refreshed and the work is handed to the module. Configuration
 * updates reach the module only when the old and new Word Writer sections compare unequal.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using System;
using Fenleno.ExtensionKit.Common.Extensions;
using System.Linq;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Targets;
using Fenleno.VAF.Logging;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.VAF.Orchestrator;
using Fenleno.ExtensionKit.Common.Extensions.PropertyDef;
using Fenleno.ExtensionKit.Common.Extensions.ObjectCreation;
using System.Security.Cryptography;
using System.Security.Policy;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.VAF.ExtensionMethods;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Because it is static, one lock instance is shared by every VaultApplication instance in
        /// the process.
        /// </summary>
        private static readonly Object lockObject = new Object();

        /// <summary>
        /// Static logger named after this class through GetCurrentClassLogger, so all instances
        /// write under the same logger name.
        /// </summary>
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #region Word Writer Module Methods

        /// <summary>
        /// Passes null as the first argument and WordWriterModule_Startup as the callback to
        /// Enrich, so the module's startup work lives in that callback rather than here.
        /// </summary>
        public void InitializeWordWriterModule()
        {
            Enrich<WordWriterModule>(null, WordWriterModule_Startup);
        }

        public void UpdateWordWriterModule(Config.Configuration old, Config.Configuration @new)
        {
            // Runs the update inside TryEnrich, together with the error message text for this
            // operation.
            TryEnrich(WordWriterModule, () =>
            {
                // The null-conditionals make a missing configuration count as a null section. If
                // both are null, nothing is sent. If only old is null, as on a first load, the
                // comparison is null != section, so OnConfigUpdate receives null as the old
                // section.
                if (old?.WordWriter != @new?.WordWriter)
                {
                    WordWriterModule.OnConfigUpdate(PermanentVault, old?.WordWriter, @new?.WordWriter, @new?.Environments);
                }
            }, "There was an error updating module configuration.");
        }

        public IEnumerable<MFiles.VAF.Configuration.ValidationFinding> ValidateWordWriterModule(Config.Configuration config)
        {
            // Unlike the update path, config is dereferenced directly, so a null config makes the
            // lambda throw inside TryEnrich instead of yielding findings.
            return TryEnrich(WordWriterModule, () => WordWriterModule.Validate(config.WordWriter), "There was an error validating module configuration.");
        }

        #endregion

        #region File Based Module Methods

        private void WordWriterEventHandler(EventHandlerEnvironment env)
        {
            // React is always called first, even when the module is disabled or the object is
            // missing, so its side effects happen for every event.
            bool firstRead = React(env);

            // Any event for which React does not return true stops here, before any rule lookup or
            // file change.
            if (!firstRead)
            {
                return;
            }
            // A null module and a disabled module both fall back to false and stop processing.
            if (!(WordWriterModule?.Enabled ?? false))
            {
                return;
            }
            if (env?.ObjVerEx == null)
            {
                return;
            }

            // ToList builds the rule sequence once, so the emptiness check and the later
            // EventHandler call see the same rules without running the lookup twice.
            var rules = WordWriterModule?.GetConfiguredRules(env.ObjVerEx)?.ToList();
            // Covers both a null result and an empty list. Either one means no configured rule
            // applies to this object version, so nothing is touched.
            if (rules?.Any() != true)
            {
                return;
            }

            // Refreshes the metadata embedded in the object's file before the module runs, so the
            // module works on a file that matches the current properties. The refresh is skipped
            // when the event's vault has no file operations object.
            var objFileOperations = env.Vault?.ObjectFileOperations;
            if (objFileOperations != null)
            {
                objFileOperations.UpdateMetadataInFile(env.ObjVer, -1, false);
            }

            // Uses PermanentVault rather than env.Vault, and passes the transaction ID's display
            // value, which is null when the event carries no transaction ID.
            WordWriterModule?.EventHandler(PermanentVault, Configuration?.WordWriter, rules, env.ObjVerEx, env.CurrentUserID, env.CurrentTransactionID?.DisplayValue, env.EventType);
        }

        #endregion

        #region Module Factory Methods

        /// <summary>
        /// Every factory follows the same pattern: the module is stored in its property before it
        /// is returned, so later lookups through that property find the same instance. When
        /// Configuration is null, both the section and the environments arrive as null.
        /// </summary>
        private AutoNumberingPropertiesModule CreateAutoNumberingPropertiesModule()
        {
            var module = new AutoNumberingPropertiesModule(License, Configuration?.AutoNumberingProperties, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            AutoNumberingPropertiesModule = module;
            return module;
        }

        private AutoStateTransitionModule CreateAutoStateTransitionModule()
        {
            var module = new AutoStateTransitionModule(License, Configuration?.AutoStateTransition, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            AutoStateTransitionModule = module;
            return module;
        }

        private ExcelIntegrationModule CreateExcelIntegrationModule()
        {
            var module = new ExcelIntegrationModule(License, Configuration?.ExcelIntegration, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ExcelIntegrationModule = module;
            return module;
        }

        private ExcelWriterModule CreateExcelWriterModule()
        {
            var module = new ExcelWriterModule(License, Configuration?.ExcelWriter, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ExcelWriterModule = module;
            return module;
        }

        private ExtendedPermissionsModule CreateExtendedPermissionsModule()
        {
            var module = new ExtendedPermissionsModule(License, Configuration?.ExtendedPermissions, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ExtendedPermissionsModule = module;
            return module;
        }

        private ExtendedReportingModule CreateExtendedReportingModule()
        {
            var module = new ExtendedReportingModule(License, Configuration?.ExtendedReporting, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ExtendedReportingModule = module;
            return module;
        }

        private ExtensionMethodsModule CreateExtensionMethodsModule()
        {
            var module = new ExtensionMethodsModule(License, Configuration?.ExtensionMethods, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ExtensionMethodsModule = module;
            return module;
        }

        private OrchestratorModule CreateOrchestratorModule()
        {
            var module = new OrchestratorModule(License, Configuration?.Orchestrator, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            OrchestratorModule = module;
            return module;
        }

        private AutoPropertiesModule CreateAutoPropertiesModule()
        {
            var module = new AutoPropertiesModule(License, Configuration?.AutoProperties, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            AutoPropertiesModule = module;
            return module;
        }

        private PropertyOperationsModule CreatePropertyOperationsModule()
        {
            var module = new PropertyOperationsModule(License, Configuration?.PropertyOperations, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            PropertyOperationsModule = module;
            return module;
        }

        private DocumentProcessingModule CreateDocumentProcessingModule()
        {
            var module = new DocumentProcessingModule(License, Configuration?.DocumentProcessing, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            DocumentProcessingModule = module;
            return module;
        }

        private ObjectCreatorModule CreateObjectCreatorModule()
        {
            var module = new ObjectCreatorModule(License, Configuration?.ObjectCreator, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ObjectCreatorModule = module;
            return module;
        }

        private PropertyBuilderModule CreatePropertyBuilderModule()
        {
            var module = new PropertyBuilderModule(License, Configuration?.PropertyBuilder, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            PropertyBuilderModule = module;
            return module;
        }

        private ValidatorModule CreateValidatorModule()
        {
            var module = new ValidatorModule(License, Configuration?.Validator, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ValidatorModule = module;
            return module;
        }

        private ExtendedAssignmentsModule CreateExtendedAssignmentsModule()
        {
            var module = new ExtendedAssignmentsModule(License, Configuration?.ExtendedAssignments, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            // The property this assigns is named AssignmentsModule, not ExtendedAssignmentsModule,
            // so search for that name when tracing where this module is used.
            AssignmentsModule = module;
            return module;
        }

        private PropertyCalculationsModule CreatePropertyCalculationsModule()
        {
            var module = new PropertyCalculationsModule(License, Configuration?.PropertyCalculations, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            PropertyCalculationsModule = module;
            return module;
        }

        private EmailNotificationsModule CreateEmailNotificationsModule()
        {
            // This constructor takes the permanent vault before the application type name, unlike
            // the other factories, so keep this argument order when changing the call.
            var module = new EmailNotificationsModule(License, Configuration?.EmailNotifications, Configuration?.Environments, PermanentVault, typeof(VaultApplication).FullName, TaskManager);
            EmailNotificationsModule = module;
            return module;
        }

        private ExtendedObjectTemplatesModule CreateExtendedObjectTemplatesModule()
        {
            // Follows the same pattern as the other factories: the object templates section and
            // the shared environments are passed in, and the instance is stored in
            // ExtendedObjectTemplatesModule.
            var module = new ExtendedObjectTemplatesModule(License, Configuration?.ExtendedObjectTemplates, Configuration?.Environments, typeof(VaultApplication).FullName, PermanentVault, TaskManager);
            ExtendedObjectTemplatesModule = module;
            return module;
        }

        #endregion
    }
}
