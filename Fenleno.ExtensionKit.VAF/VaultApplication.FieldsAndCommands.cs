/*
 * Keeps the module instances and the logger in static fields and adds vault extension methods that
 * start or stop run-once and recalculate work, plus one that runs a named extension method on a
 * background thread. The start commands put the module name from env.Input into a task directive
 * and return whatever TaskManager.AddTask returns, or null when TaskManager is null. The stop
 * commands and the background runner always return an empty string. AutoStateTransition and
 * AutoNumberingProperties use the same Enrich/TryEnrich pattern here: an exception during
 * initialisation reaches the caller, while update and validation failures are only logged as
 * warnings.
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
    /// <summary>
    /// The fields behind the keys, the logger and the refresh command, the static module backing
    /// fields, and the Initialize/Update/Validate methods of AutoStateTransition and
    /// AutoNumberingProperties (same pattern as the module factories and configuration updates).
    /// </summary>
    public partial class VaultApplication
    {
        /// <summary>
        /// Static and read-only, so every VaultApplication instance shares one logger. The Logger
        /// and log properties below return this same object.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        // The refresh command built in the constructor; the keys read by SetLicenseDecoder (c stays unset).
        private CustomDomainCommand refreshDashboardCommand;
        private string c, d, e, f;

        /// <summary>
        /// These fields are static, so each module instance is shared by all VaultApplication
        /// objects in the process rather than held per object.
        /// </summary>
        private static OrchestratorModule _orchestratorModule;
        private static EmailNotificationsModule _emailNotificationsModule;
        private static ExtendedAssignmentsModule _extendedAssignmentsModule;
        private static PropertyCalculationsModule _propertyCalculationsModule;
        private static PropertyOperationsModule _propertyOperationsModule;
        private static DocumentProcessingModule _documentProcessingModule;
        private static AutoStateTransitionModule _autoStateTransitionModule;
        private static AutoPropertiesModule _autoPropertiesModule;
        private static AutoNumberingPropertiesModule _autoNumberingPropertiesModule;
        private static ObjectCreatorModule _objectCreatorModule;
        private static PropertyBuilderModule _propertyBuilderModule;
        private static ValidatorModule _validatorModule;
        private static ExtendedObjectTemplatesModule _extendedObjectTemplatesModule;
        private static ExtendedPermissionsModule _extendedPermissionsModule;
        private static SqlIntegrationModule _sqlIntegrationModule;
        private static ExtensionMethodsModule _extensionMethodsModule;
        private static HttpIntegrationModule _httpIntegrationModule;
        private static ExcelIntegrationModule _excelIntegrationModule;
        private static ExcelWriterModule _excelWriterModule;
        private static WordIntegrationModule _wordIntegrationModule;
        private static WordWriterModule _wordWriterModule;
        private static ExtendedReportingModule _extendedReportingModule;
        private static VersioningModule _versioningModule;
        private static DataTransferModule _dataTransferModule;
        private static VaultToVaultSyncModule _vaultToVaultSyncModule;

        // Vault extension methods the modules call by name (TriggerBasedModule/PropertyBasedModule dashboard
        // commands, BaseModule.ExecuteExtMethodInBackground). The input is the module name; the work is done by the
        // RunOnceRule (VaultApplication.ScheduledAndRunOnceTasks.cs) and RecalculateRule (VaultApplication.RecalculationAndDigestTasks.cs) task processors.
        // The queue ids and task types the pieces read by short names (those of the [TaskProcessor] attributes).
        private const string TaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.Rules.TaskQueueId;
        private const string ExtendedObjectTemplateTaskType = Fenleno.ExtensionKit.Common.Constants.TaskQueues.Rules.ExtendedObjectTemplateTaskType;
        private const string ScheduledTaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.Scheduled.TaskQueueId;
        private const string RunOnceTaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.RunOnce.TaskQueueId;
        private const string RecalculateTaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.Recalculate.TaskQueueId;
        private const string DailyPropertyRecalculationTaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.DailyPropertyRecalculation.TaskQueueId;
        private const string EmailDigestTaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.EmailNotifications.Digest.TaskQueueId;
        private const string EmailMailboxListenerTaskQueueId = Fenleno.ExtensionKit.Common.Constants.TaskQueues.EmailNotifications.MailboxListener.TaskQueueId;
        /// <summary>
        /// Logger and log are aliases for the field above, so log output looks the same whichever
        /// name a piece uses.
        /// </summary>
        private static Logger Logger => logger;
        private static Logger log => logger;

        /// <summary>
        /// The four run-once and recalculate commands below use these literal queue ids. A stop
        /// call reaches tasks only when its queue id and task type match the pair used to enqueue
        /// them.
        /// </summary>
        private const string RunOnceQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.RunOnce";
        private const string RecalculateQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Recalculate";

        /// <summary>
        /// Both extension method names lead to this one method. env.Input is used unchecked as the
        /// module name, so null or empty input is still queued. If TaskManager is null, the
        /// null-conditional returns null instead of throwing.
        /// </summary>
        [VaultExtensionMethod("ExecuteRunOnceCommand")]
        [VaultExtensionMethod("RunOnceCommandInBackground")]
        public string ExecuteRunOnceCommand(EventHandlerEnvironment env)
            => TaskManager?.AddTask(env.Vault, RunOnceQueueId, "RunOnce", new Fenleno.ExtensionKit.Common.TaskDirectives.RunOnceTaskDirective { ModuleName = env.Input });

        [VaultExtensionMethod("StopRunOnceCommand")]
        public string StopRunOnceCommand(EventHandlerEnvironment env)
        {
            // Cancels on the same queue id and "RunOnce" type that ExecuteRunOnceCommand enqueues
            // to. If TaskManager is null nothing happens, and the caller still receives an empty
            // string.
            TaskManager?.CancelAllFutureExecutions(RunOnceQueueId, "RunOnce", true, env.Vault);
            return string.Empty;
        }

        /// <summary>
        /// Mirrors ExecuteRunOnceCommand with the recalculate queue and the "Recalculate" task
        /// type. The result is AddTask's return value, or null when TaskManager is null.
        /// </summary>
        [VaultExtensionMethod("ExecuteRecalculateCommand")]
        public string ExecuteRecalculateCommand(EventHandlerEnvironment env)
            => TaskManager?.AddTask(env.Vault, RecalculateQueueId, "Recalculate", new Fenleno.ExtensionKit.Common.TaskDirectives.RecalculateTaskDirective { ModuleName = env.Input });

        [VaultExtensionMethod("StopRecalculateCommand")]
        public string StopRecalculateCommand(EventHandlerEnvironment env)
        {
            // Must use the same queue id and type as ExecuteRecalculateCommand, or queued
            // recalculations are left in place.
            TaskManager?.CancelAllFutureExecutions(RecalculateQueueId, "Recalculate", true, env.Vault);
            return string.Empty;
        }

        /// <summary>Runs the wrapped extension method on the permanent vault without making the caller wait.</summary>
        [VaultExtensionMethod("ExtensionMethodInBackground")]
        public string ExtensionMethodInBackground(EventHandlerEnvironment env)
        {
            // A null input becomes an empty string, for which DeserializeObject returns null, and
            // the input?. check below handles that case. Malformed JSON still throws to the
            // caller.
            var input = Newtonsoft.Json.JsonConvert.DeserializeObject<Fenleno.ExtensionKit.Common.ExtMethods.BackgroundExtMethodInput>(env.Input ?? "");
            // A missing method name ends the call quietly with an empty result, so the caller
            // cannot tell this case from a run that started.
            if (string.IsNullOrEmpty(input?.ExtMethodName))
                return string.Empty;
            // Captured before the task starts, so the background work always runs against the
            // permanent vault rather than env.Vault from the calling request.
            var vault = PermanentVault;
            // The task is never awaited. The empty string returned below only means the run was
            // started, not that it finished or succeeded.
            System.Threading.Tasks.Task.Run(() =>
            {
                // Failures are logged as warnings with the method name and never reach the caller.
                try { vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod(input.ExtMethodName, input.ExtMethodInput); }
                catch (System.Exception ex) { logger.Warn(ex, "Error running extension method {Method} in background.", input.ExtMethodName); }
            });
            return string.Empty;
        }

        /// <summary>
        /// Enrich gets a null module, so creation logs carry empty module scope values and
        /// EventLogId. An exception thrown during creation propagates to the caller.
        /// </summary>
        public void InitializeAutoStateTransitionModule()
            => Enrich<AutoStateTransitionModule>(null, CreateAutoStateTransitionModule);

        /// <summary>
        /// Every configuration access is null-conditional, so a null old or new configuration
        /// passes null sections to OnConfigUpdate instead of throwing. A null module skips the call
        /// entirely.
        /// </summary>
        public void UpdateAutoStateTransitionModule(Config.Configuration old, Config.Configuration @new)
            => TryEnrich(AutoStateTransitionModule, () => AutoStateTransitionModule?.OnConfigUpdate(PermanentVault, old?.AutoStateTransition, @new?.AutoStateTransition, @new?.Environments), "There was an error updating module configuration.");

        /// <summary>
        /// If the module is null the lambda returns null, so the caller gets null findings, just as
        /// it does when validation throws.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateAutoStateTransitionModule(Config.Configuration config)
            => TryEnrich(AutoStateTransitionModule, () => AutoStateTransitionModule?.Validate(config?.AutoStateTransition), "There was an error validating module configuration.");

        /// <summary>
        /// Uses the same pattern as InitializeAutoStateTransitionModule. Creation errors are not
        /// caught here.
        /// </summary>
        public void InitializeAutoNumberingPropertiesModule()
            => Enrich<AutoNumberingPropertiesModule>(null, CreateAutoNumberingPropertiesModule);

        /// <summary>
        /// Null old or new configuration objects reach the module as null sections. Exceptions
        /// thrown inside the module are logged by TryEnrich and the update is skipped.
        /// </summary>
        public void UpdateAutoNumberingPropertiesModule(Config.Configuration old, Config.Configuration @new)
            => TryEnrich(AutoNumberingPropertiesModule, () => AutoNumberingPropertiesModule?.OnConfigUpdate(PermanentVault, old?.AutoNumberingProperties, @new?.AutoNumberingProperties, @new?.Environments), "There was an error updating module configuration.");

        /// <summary>
        /// Returns the module's findings, or null when the module is missing or Validate throws.
        /// </summary>
        public IEnumerable<ValidationFinding> ValidateAutoNumberingPropertiesModule(Config.Configuration config)
            => TryEnrich(AutoNumberingPropertiesModule, () => AutoNumberingPropertiesModule?.Validate(config?.AutoNumberingProperties), "There was an error validating module configuration.");
    }
}
