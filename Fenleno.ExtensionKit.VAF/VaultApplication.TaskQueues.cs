/*
 * Runs two kinds of background task and keeps vault task queues in step with configuration. A
 * delivery notification job has its Base64 body decoded outside the transaction, then job.Commit
 * runs the static overload, which hands the bytes and directive fields to
 * DeliveryNotificationHandlersFactory. The cleanup job removes expired entries from two Named
 * Value Storage namespaces using the configured retention. UpdateTaskQueues checks seven queues;
 * when a queue's settings differ from both the old configuration and the live queue, it writes the
 * poll interval and concurrency back to that queue. Errors in each path are logged as warnings
 * rather than rethrown.
 */
using System;
using System.Linq;
using Nvs = Fenleno.ExtensionKit.Common.NamedValueStorage;
using Mod = Fenleno.ExtensionKit.Modules.EmailNotifications;
using DN = Fenleno.ExtensionKit.Common.Email.DeliveryNotifications;
using EmailConfig = Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Email.Config;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFiles.VAF.Extensions.Dashboards;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Email;
using Fenleno.ExtensionKit.Modules.EmailNotifications;
using Fenleno.ExtensionKit.Common.Email.DeliveryNotifications.Handlers;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.VAF.Config;

namespace Fenleno.ExtensionKit.VAF
{
    public partial class VaultApplication : VaultApplicationWithScheduledRules<Config.Configuration>
    {
        [ShowOnDashboard("Delivery notifications processing", Description = "E-mail delivery notifications")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.EmailNotifications.MailboxListener", "ProcessDeliveryNotificationTaskType", TransactionMode = TransactionMode.Hybrid)]
        public void ProcessDeliveryNotification(ITaskProcessingJob<DN::DeliveryNotificationTaskDirective> job)
        {
            // Nothing is processed or logged when there is no job or no email notifications module
            // instance.
            if (job is null || EmailNotificationsModule is null)
                return;
            
            // Each using var disposes its pushed property when the method exits, so these values
            // tag only log entries written during this call, including those from the Commit
            // callback.
            using var moduleName = ScopeContext.PushProperty("ModuleName", EmailNotificationsModule.Name);
            using var moduleKey = ScopeContext.PushProperty("ModuleKey", EmailNotificationsModule.Key);
            using var eventId = ScopeContext.PushProperty("EventId", EmailNotificationsModule.EventId);
            using var taskId = ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID);
            
            // Stays null when the body is missing, blank or not valid Base64; the inner overload
            // then returns early, but Commit is still reached.
            byte[] message = null;
            
            try
            {
                logger.Trace("Processing delivery notification {DeliveryNotificationId}.", job.Directive?.MessageId);
                
                // Invalid Base64 throws a FormatException, which is caught below; each 4-character
                // Base64 group yields up to 3 bytes.
                message = string.IsNullOrWhiteSpace(job.Directive?.MessageBodyBase64)
                    ? null
                    : Convert.FromBase64String(job.Directive.MessageBodyBase64);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error getting delivery notification {DeliveryNotificationId} from server.", job.Directive?.MessageId);
            }
            
            try
            {
                // Decoding is kept outside the commit, so only handler work runs against the vault
                // given to the callback; any exception from Commit is logged and not rethrown.
                job.Commit(vault => ProcessDeliveryNotification(job, message, vault));
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error executing task {TaskID} with the following directive {TaskDirective}", job?.TaskInfo?.TaskID, job?.Directive);
            }
        }
        
        /// <summary>
        /// Reads the module through null-conditionals because, unlike the public processor, it does
        /// not check the module itself.
        /// </summary>
        private static void ProcessDeliveryNotification(ITaskProcessingJob<DN::DeliveryNotificationTaskDirective> job, byte[] message, Vault vault)
        {
            if (job is null)
                return;

            using var moduleName = ScopeContext.PushProperty("ModuleName", EmailNotificationsModule?.Name);
            using var moduleKey = ScopeContext.PushProperty("ModuleKey", EmailNotificationsModule?.Key);
            using var eventId = ScopeContext.PushProperty("EventId", EmailNotificationsModule?.EventId);
            using var taskId = ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID);
            
            try
            {
                // A null body or directive ends the work silently, without a log entry.
                if (message is null || job.Directive is null)
                    return;

                // Passes the raw message bytes with the directive's subject, in-reply-to, delivery
                // result and NVS namespace; the factory decides how the notification is handled.
                DeliveryNotificationHandlersFactory.ProcessDeliveryNotification(
                    vault, 
                    message, 
                    job.Directive.MessageSubject,
                    job.Directive.InReplyTo,
                    job.Directive.DeliveryResult,
                    job.Directive.EmailNotificationsNvsNamespace);

                logger.Trace("Processed delivery notification {DeliveryNotificationId}.", job.Directive.MessageId);
            }
            catch (Exception ex)
            {
                // Swallowed here, so the Commit callback returns normally even when handling
                // fails.
                logger.Warn(ex, "Error processing delivery notification  {DeliveryNotificationId}.", job.Directive?.MessageId);
            }
        }
 
        [ShowOnDashboard("NVS Cleanup", Description = "Named Value Storage Cleanup that can be configured in advanced settings.")]
        [TaskProcessor("Fenleno.ExtensionKit.VAF.VaultApplication.NamedValueStorageCleanup", "NamedValueStorageCleanup", TransactionMode = TransactionMode.Full)]
        [TaskExceptionBehavior(TaskProcessingJobResult.Retry, "0x8004000B", "0x800408A4")]
        public void NamedValueStorageCleanup(ITaskProcessingJob<TaskDirective> job)
        {
            // A job without a vault is skipped before any logging scope is pushed.
            if (job?.Vault is null)
                return;

            using var taskId = ScopeContext.PushProperty("TaskID", job.TaskInfo?.TaskID);

            // Each namespace call catches its own errors, so a failure cleaning the first
            // namespace does not stop the second.
            NamedValueStorageCleanup<TransactionRollbackNvsValue>(job.Vault, "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions");
            NamedValueStorageCleanup<EventHandlerNvsValue>(job.Vault, "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions");
        }
       

        /// <summary>
        /// T is the stored value type the cleanup reads; values default to the combined XML named
        /// value type.
        /// </summary>
        private void NamedValueStorageCleanup<T>(Vault vault, string ns, MFNamedValueType type = MFNamedValueType.MFValueTypeCombinedXML) where T : NvsValue
        {
            try
            {
                // Retention comes from advanced settings and falls back to 7 when the
                // configuration, the advanced settings or the value is missing.
                NamedValueStorageOperations.RemoveExpiredValuesFromNVS<T>(
                    vault, ns, type, 
                    Configuration?.AdvancedSettings?.NamedValuesRetention ?? 7,
                    false);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error removing expired values from NVS namespace {Namespace}", ns);
            }
        }
        
        /// <summary>
        /// The current Configuration supplies the new settings, so it must already hold the updated
        /// configuration when this runs; the old configuration only serves change detection and may
        /// be null.
        /// </summary>
        private void UpdateTaskQueues(Config.Configuration oldConfiguration)
        {
            var config = Configuration?.AdvancedSettings?.TaskQueues;
            var oldConfig = oldConfiguration?.AdvancedSettings?.TaskQueues;
            
            UpdateTaskQueueSettings(
                TaskQueueId,
                config?.BackgroundRulesTaskQueueSettings,
                oldConfig?.BackgroundRulesTaskQueueSettings);
            
            UpdateTaskQueueSettings(
                ScheduledTaskQueueId,
                config?.ScheduledRulesTaskQueueSettings,
                oldConfig?.ScheduledRulesTaskQueueSettings);
            
            UpdateTaskQueueSettings(
                RunOnceTaskQueueId,
                config?.RunOnceRulesTaskQueueSettings,
                oldConfig?.RunOnceRulesTaskQueueSettings);
            
            UpdateTaskQueueSettings(
                RecalculateTaskQueueId,
                config?.OnDemandPropertiesRecalculationTaskQueueSettings,
                oldConfig?.OnDemandPropertiesRecalculationTaskQueueSettings);
            
            UpdateTaskQueueSettings(
                DailyPropertyRecalculationTaskQueueId,
                config?.DailyPropertiesRecalculationTaskQueueSettings,
                oldConfig?.DailyPropertiesRecalculationTaskQueueSettings);
            
            UpdateTaskQueueSettings(
                EmailDigestTaskQueueId,
                config?.DigestRulesTaskQueueSettings,
                oldConfig?.DigestRulesTaskQueueSettings);
            
            UpdateTaskQueueSettings(
                EmailMailboxListenerTaskQueueId,
                config?.ProcessDeliveryNotificationsTaskQueueSettings,
                oldConfig?.ProcessDeliveryNotificationsTaskQueueSettings);
        }

        /// <summary>
        /// Applies the configured poll interval and concurrency to one queue, but only after
        /// several guards that each return early with a trace message.
        /// </summary>
        private void UpdateTaskQueueSettings(
            string taskQueueId,
            Fenleno.ExtensionKit.Common.Config.Common.TaskQueueSettings newConfiguredSettings,
            Fenleno.ExtensionKit.Common.Config.Common.TaskQueueSettings oldConfiguredSettings)
        {
            try
            {
                // With no configured settings, the queue keeps whatever it currently has.
                if (newConfiguredSettings is null)
                {
                    logger.Trace("Settings for task queue {TaskQueueId} have not been configured", taskQueueId);
                    return;
                }
                
                // Settings that match the previous configuration are skipped, even if the live
                // queue has drifted from them.
                if (newConfiguredSettings.Equals(oldConfiguredSettings))
                {
                    logger.Trace("Configured settings for task queue {TaskQueueId} have not been changed", taskQueueId);
                    return;
                }

                // A null TaskManager yields no queue and leads to the early return below.
                var queue = TaskManager?.GetQueue(taskQueueId);

                if (queue is null)
                {
                    logger.Trace("Could not get task queue {TaskQueueId}", taskQueueId);
                    return;
                }

                var queueSettings = queue?.GetSettings();

                if (queueSettings is null)
                {
                    logger.Trace("Could not get current settings for task queue {TaskQueueId}", taskQueueId);
                    return;
                }

                // Compares the configured values with the queue's live settings, so an edit that
                // already matches the queue causes no update.
                var differences = newConfiguredSettings.GetChanges(queueSettings)?.ToList();

                if (differences is null || !differences.Any())
                {
                    logger.Trace("No differences found between configured and current settings for task queue {TaskQueueId}", taskQueueId);
                    return;
                }
                
                // Each change is logged in the form "Name changed from A to B", for example
                // "MaxConcurrency changed from 2 to 4".
                logger.Trace("Configured settings for task queue {TaskQueueId} are different than current settings: {TaskQueueSettingChanges}", 
                    taskQueueId, differences.Select(ch => ch.PropertyName + " changed from " + ch.ValueA + " to " + ch.ValueB));

                // Only these two values change; the other settings keep their current values
                // because the fetched object is modified in place. A TaskPollIntervalSeconds of 10
                // becomes a 10-second interval.
                queueSettings.TaskPollInterval = TimeSpan.FromSeconds(newConfiguredSettings.TaskPollIntervalSeconds);
                queueSettings.MaxConcurrency = newConfiguredSettings.MaxConcurrency;

                queue.UpdateSettings(queueSettings);

                logger.Info("Updated settings for task queue {TaskQueueId}", taskQueueId);
            }
            catch (Exception ex)
            {
                // Caught per queue, so one failing queue does not stop UpdateTaskQueues from
                // handling the rest.
                logger.Warn(ex, "Error updating settings for task queue {TaskQueueId}", taskQueueId);
            }     
        }
    }
}
