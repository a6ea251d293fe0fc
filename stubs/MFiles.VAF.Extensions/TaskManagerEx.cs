// Stand-in for MFiles.VAF.Extensions (not served here): TaskManagerEx (MFiles.VAF's task manager plus
// queries over a queue's executions, cancelling and rescheduling), TaskDirectiveWithDisplayName and the
// RecurringOperationConfigurationManager that schedules the configured recurring operations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.AppTasks;
using MFiles.VAF;
using MFilesAPI;

namespace MFiles.VAF.Extensions
{
    /// <summary>A task directive with a text shown for it on the dashboard.</summary>
    [DataContract]
    public partial class TaskDirectiveWithDisplayName : TaskDirective
    {
        [DataMember]
        public string DisplayName { get; set; }

        public override string GetDisplayName() => string.IsNullOrWhiteSpace(DisplayName) ? base.GetDisplayName() : DisplayName;
    }

    /// <summary>MFiles.VAF's task manager, owned by an application built on <see cref="ConfigurableVaultApplicationBase{T}"/>, plus rescheduling.</summary>
    public partial class TaskManagerEx<TConfiguration> : TaskManager
        where TConfiguration : class, new()
    {
        public TaskManagerEx(ConfigurableVaultApplicationBase<TConfiguration> vaultApplication, string id, Vault permanentVault, IVaultTransactionRunner transactionRunner = null)
            : base(vaultApplication, id, permanentVault, transactionRunner)
        {
            Application = vaultApplication;
            TaskEvent += RescheduleRecurringOperation;
        }

        /// <summary>After a run of a recurring operation, queues its next run (unless one is already waiting).</summary>
        private void RescheduleRecurringOperation(object sender, TaskManagerEventArgs e)
        {
            if (e?.EventType != TaskManagerEventType.TaskCompleted_v10 || e.Tasks == null) return;
            var recurring = Application?.RecurringOperationConfigurationManager;
            if (recurring == null) return;
            foreach (var task in e.Tasks.Where(t => t != null && t.State != MFTaskState.MFTaskStateWaiting))
            {
                var next = recurring.GetNextTaskProcessorExecution(task.QueueID, task.TaskType);
                if (next == null || GetPendingExecutions<TaskDirective>(task.QueueID, task.TaskType).Any()) continue;
                AddTask(Vault, task.QueueID, task.TaskType, null, next.Value.UtcDateTime);
            }
        }

        /// <summary>The application, typed.</summary>
        public ConfigurableVaultApplicationBase<TConfiguration> Application { get; }

        /// <summary>Replaces the waiting executions of the task type with one at <paramref name="nextExecution"/> (now when null); returns the new task's id.</summary>
        public string RescheduleTask(string queueId, string taskType, TaskDirective directive = null, Vault vault = null, DateTimeOffset? nextExecution = null)
        {
            CancelAllFutureExecutions(queueId, taskType, false, vault ?? Vault);
            return AddTask(vault ?? Vault, queueId, taskType, directive, nextExecution?.UtcDateTime);
        }
    }

    /// <summary>Reads the recurring operations of the configuration and keeps one waiting execution of each in its queue.</summary>
    public partial class RecurringOperationConfigurationManager<TConfiguration> : RecurringOperationConfigurationCollection
        where TConfiguration : class, new()
    {
        public RecurringOperationConfigurationManager(ConfigurableVaultApplicationBase<TConfiguration> vaultApplication)
        {
            VaultApplication = vaultApplication ?? throw new ArgumentNullException(nameof(vaultApplication));
        }

        public ConfigurableVaultApplicationBase<TConfiguration> VaultApplication { get; }

        /// <summary>Reads the configuration again and (re)schedules each recurring operation at its next run.</summary>
        public virtual void PopulateFromConfiguration(bool isVaultStartup = false)
        {
            Populate(VaultApplication.Configuration);
            var taskManager = VaultApplication.TaskManager;
            if (taskManager == null) return;
            foreach (var entry in Values)
            {
                var attribute = entry.Item1;
                var runNow = isVaultStartup && (attribute.RunOnVaultStartup || entry.Item2.RunOnVaultStartup == true);
                var next = runNow ? DateTimeOffset.Now : entry.Item2.GetNextExecution();
                if (next == null)
                {
                    taskManager.CancelAllFutureExecutions(attribute.QueueID, attribute.TaskType);
                    continue;
                }
                taskManager.RescheduleTask(attribute.QueueID, attribute.TaskType, null, VaultApplication.PermanentVault, next);
            }
        }
    }
}
