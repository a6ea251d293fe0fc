/*
 * Gathers configuration validation findings from every extension module and lists the module
 * instances themselves. ValidateModules runs 25 per-module validators in a fixed order on the same
 * configuration object, inside one logged Operation, and appends each result to one shared list. A
 * validator that returns null counts as having no findings. GetModules is static and builds a new
 * array of the 25 module objects on each call. Its order differs from the validation order; for
 * example, ExtendedObjectTemplatesModule comes second there but is validated thirteenth.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.VAF.Config.Console;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.DataTransfer;
using Fenleno.ExtensionKit.Modules.DocumentProcessing;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.HttpIntegration;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.Reporting;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.WordIntegration;
using Fenleno.ExtensionKit.Modules.WordWriter;
using Fenleno.ExtensionKit.Modules.ExcelIntegration;
using Fenleno.ExtensionKit.Modules.ExcelWriter;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.Configurator;
using GlobalConfig = MFiles.VAF.Configuration.JsonAdaptor.GlobalConfig;
using MFiles.VAF.Extensions.MultiServerMode.ConfigurationStorage;
using MFiles.VAF.Extensions.ScheduledRuleExtension;
using Fenleno.ExtensionKit.VAF.Orchestrator;
using Fenleno.ExtensionKit.VAF.Config.Reset;
using Fenleno.ExtensionKit.Common.Config.Common.Logging;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.Email;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Email.EmailNotificationTask;
using Fenleno.ExtensionKit.Common.Extensions.Module;
using Fenleno.ExtensionKit.Module.Extensions;
using Fenleno.ExtensionKit.Common.OAuth;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.ScheduledRules;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication :
        VaultApplicationWithScheduledRules<Config.Configuration>
    {
        /// <summary>
        /// Runs every module validator on the given configuration and merges their findings into
        /// one sequence. The validators run one after another, with no early exit. A module with
        /// errors does not stop later modules from being checked, so one call reports every
        /// module's problems together. If config is null, the same null reference is passed to each
        /// validator, and how they handle it is up to them.
        /// </summary>
        private IEnumerable<ValidationFinding> ValidateModules(Config.Configuration config)
        {
            // This is the single accumulator for all modules. Findings keep the order of the calls
            // below, so Orchestrator findings come first and Versioning findings come last. Inside
            // each module's block, the order is whatever that validator returned.
            var validationFindings = new List<ValidationFinding>();

            // The whole validation pass is wrapped in one Operation, created with the class logger
            // and the two NLog levels given here. The using block disposes the Operation even if a
            // validator throws. Each call below uses "?? new List<ValidationFinding>()" because
            // AddRange throws ArgumentNullException on a null collection. Without the fallback,
            // one validator returning null would end the whole pass.
            using (var operation = new Operation(logger, "Validation of all module configurations", NLog.LogLevel.Debug, NLog.LogLevel.Trace))
            {
                //Orchestrator module
                validationFindings.AddRange(ValidateOrchestratorModule(config) ?? new List<ValidationFinding>());

                //Assignments module
                validationFindings.AddRange(ValidateExtendedAssignmentsModule(config) ?? new List<ValidationFinding>()); 

                //PropertyCalculations module
                validationFindings.AddRange(ValidatePropertyCalculationsModule(config) ?? new List<ValidationFinding>());

                //PropertyOperations module
                validationFindings.AddRange(ValidatePropertyOperationsModule(config) ?? new List<ValidationFinding>());

                //DocumentProcessing module
                validationFindings.AddRange(ValidateDocumentProcessingModule(config) ?? new List<ValidationFinding>());

                //AutoStateTransition module
                validationFindings.AddRange(ValidateAutoStateTransitionModule(config) ?? new List<ValidationFinding>());

                //EmailNotifications module
                validationFindings.AddRange(ValidateEmailNotificationsModule(config) ?? new List<ValidationFinding>());

                //AutoProperties module
                validationFindings.AddRange(ValidateAutoPropertiesModule(config) ?? new List<ValidationFinding>());

                //AutoNumberingProperties module
                validationFindings.AddRange(ValidateAutoNumberingPropertiesModule(config) ?? new List<ValidationFinding>());

                //ObjectCreator module
                validationFindings.AddRange(ValidateObjectCreatorModule(config) ?? new List<ValidationFinding>());

                //PropertyBuilder module
                validationFindings.AddRange(ValidatePropertyBuilderModule(config) ?? new List<ValidationFinding>());

                //Validator module
                validationFindings.AddRange(ValidateValidatorModule(config) ?? new List<ValidationFinding>());

                //ExtendedObjectTemplates module
                validationFindings.AddRange(ValidateExtendedObjectTemplatesModule(config) ?? new List<ValidationFinding>());

                //ExtendedPermissions module
                validationFindings.AddRange(ValidateExtendedPermissionsModule(config) ?? new List<ValidationFinding>());

                //SqlIntegration module
                validationFindings.AddRange(ValidateSqlIntegrationModule(config) ?? new List<ValidationFinding>());

                //HttpIntegration module
                validationFindings.AddRange(ValidateHttpIntegrationModule(config) ?? new List<ValidationFinding>());

                //ExcelIntegration module
                validationFindings.AddRange(ValidateExcelIntegrationModule(config) ?? new List<ValidationFinding>());

                //ExcelWriter module
                validationFindings.AddRange(ValidateExcelWriterModule(config) ?? new List<ValidationFinding>());

                //WordIntegration module
                validationFindings.AddRange(ValidateWordIntegrationModule(config) ?? new List<ValidationFinding>());

                //WordWriter module
                validationFindings.AddRange(ValidateWordWriterModule(config) ?? new List<ValidationFinding>()); 

                //ExtensionMethods module
                validationFindings.AddRange(ValidateExtensionMethodsModule(config) ?? new List<ValidationFinding>());

                //Reporting module
                validationFindings.AddRange(ValidateExtendedReportingModule(config) ?? new List<ValidationFinding>());

                //DataTransfer module
                validationFindings.AddRange(ValidateDataTransferModule(config) ?? new List<ValidationFinding>());

                //VaultToVaultSync module
                validationFindings.AddRange(ValidateVaultToVaultSyncModule(config) ?? new List<ValidationFinding>());

                //Versioning module
                validationFindings.AddRange(ValidateVersioningModule(config) ?? new List<ValidationFinding>());

                // This is reached only after all 25 validators have returned. If any validator
                // throws, this call is skipped, the using block disposes the Operation, and the
                // exception reaches the caller with no findings returned.
                operation.Complete();
            }

            // The result is returned as IEnumerable even though it is a List. It is empty, not
            // null, when no module reports anything, so callers can enumerate it without a null
            // check.
            return validationFindings;
        }


        /// <summary>
        /// Returns the module objects as IEKModule so callers can treat every module the same way.
        /// Because the method is static, it needs no VaultApplication instance. That means each
        /// module name listed here must be a static member.
        /// </summary>
        public static IEnumerable<Module.Modules.IEKModule> GetModules()
        {
            // A new array is allocated on every call, so a caller that reorders or overwrites
            // entries does not change what the next caller receives. The elements are still
            // references to the same module objects, not copies. To add a module, add it to this
            // array and add its validator call to ValidateModules; the two lists are kept
            // separately.
            return new Module.Modules.IEKModule[] {
                OrchestratorModule,
                ExtendedObjectTemplatesModule,
                ExtendedPermissionsModule,
                PropertyCalculationsModule,
                PropertyOperationsModule,
                DocumentProcessingModule,
                AutoStateTransitionModule,
                EmailNotificationsModule,
                AssignmentsModule,
                AutoPropertiesModule,
                AutoNumberingPropertiesModule,
                ObjectCreatorModule,
                PropertyBuilderModule,
                ValidatorModule,
                SqlIntegrationModule,
                HttpIntegrationModule,
                WordIntegrationModule,
                WordWriterModule,
                ExcelIntegrationModule,
                ExcelWriterModule,
                ExtensionMethodsModule,
                ExtendedReportingModule,
                DataTransferModule,
                VaultToVaultSyncModule,
                VersioningModule
            };
        }


    }
}
