// Stand-in for MFiles.VAF.Extensions (not served here): ConfigurableVaultApplicationBase - the application
// base that adds to MFiles.VAF's: an extended task manager (TaskManagerEx), recurring operations read from
// the configuration ([RecurringOperationConfiguration]) and scheduled in the task queues, and dashboard
// sections for the task queues ([ShowOnDashboard]) and logging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Extensions.Configuration;
using MFiles.VAF.Extensions.Dashboards;
using MFilesAPI;

namespace MFiles.VAF.Extensions
{
    public partial class ConfigurableVaultApplicationBase<TSecureConfiguration> : MFiles.VAF.Core.ConfigurableVaultApplicationBase<TSecureConfiguration>
        where TSecureConfiguration : class, new()
    {
        /// <summary>The task manager, as the extended one.</summary>
        public new TaskManagerEx<TSecureConfiguration> TaskManager => base.TaskManager as TaskManagerEx<TSecureConfiguration>;

        /// <summary>The recurring operations of the current configuration.</summary>
        public RecurringOperationConfigurationManager<TSecureConfiguration> RecurringOperationConfigurationManager { get; private set; }

        protected override TaskManager CreateTaskManager()
            => new TaskManagerEx<TSecureConfiguration>(this, GetType().Namespace, PermanentVault, GetTransactionRunner());

        protected override void StartApplication()
        {
            ApplyLoggingConfiguration(true);
            RecurringOperationConfigurationManager = new RecurringOperationConfigurationManager<TSecureConfiguration>(this);
            base.StartApplication();
        }

        public override void StartOperations(Vault vaultPersistent)
        {
            base.StartOperations(vaultPersistent);
            RecurringOperationConfigurationManager?.PopulateFromConfiguration(true);
        }

        protected override void OnConfigurationUpdated(TSecureConfiguration oldConfiguration, bool isValid, bool updateExternals)
        {
            base.OnConfigurationUpdated(oldConfiguration, isValid, updateExternals);
            ApplyLoggingConfiguration(false);
            RecurringOperationConfigurationManager?.PopulateFromConfiguration(false);
        }

        /// <summary>The application's version (from its appdef / assembly).</summary>
        public virtual string GetVersion() => MFiles.VAF.Common.ApplicationDefinition.Version?.ToString();

        /// <summary>The publisher named in the application definition.</summary>
        public virtual string GetPublisher() => MFiles.VAF.Common.ApplicationDefinition.Publisher;

        /// <summary>The lowest M-Files version the application needs.</summary>
        public virtual string GetRequiredMFilesVersion() => MFiles.VAF.Common.ApplicationDefinition.RequiredMFilesVersion?.ToString();

        /// <summary>The task processors of this application with their queue, task type and dashboard attributes.</summary>
        protected virtual IEnumerable<(MethodInfo Method, TaskProcessorAttribute Processor, ShowOnDashboardAttribute Show)> GetTaskProcessors()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var method in GetType().GetMethods(flags))
            {
                var processor = method.GetCustomAttribute<TaskProcessorAttribute>(true);
                if (processor == null) continue;
                if (method.GetCustomAttribute<HideOnDashboardAttribute>(true) != null) continue;
                yield return (method, processor, method.GetCustomAttribute<ShowOnDashboardAttribute>(true));
            }
        }

        /// <summary>
        /// Dashboard section listing each task processor shown on the dashboard: its name, description,
        /// schedule and the latest executions of its queue. Null when there are none.
        /// </summary>
        public virtual IDashboardContent GetAsynchronousOperationDashboardContent(IConfigurationRequestContext context)
        {
            var processors = GetTaskProcessors().Where(p => p.Show != null).OrderBy(p => p.Show.Order).ThenBy(p => p.Show.Name).ToList();
            if (processors.Count == 0) return null;
            var table = new DashboardTable();
            table.AddRow(DashboardTableRowType.Header).AddCells("Operation", "Schedule", "Status");
            foreach (var p in processors)
            {
                var name = "<strong>" + WebUtility.HtmlEncode(p.Show.Name) + "</strong>"
                    + (string.IsNullOrEmpty(p.Show.Description) ? "" : "<br/>" + WebUtility.HtmlEncode(p.Show.Description));
                string schedule = "On demand";
                if (RecurringOperationConfigurationManager != null
                    && RecurringOperationConfigurationManager.TryGetValue(p.Processor.QueueId, p.Processor.TaskType, out var recurrence))
                {
                    schedule = recurrence.ToDashboardDisplayString();
                }
                var waiting = TaskManager?.GetPendingExecutions<TaskDirective>(p.Processor.QueueId, p.Processor.TaskType)?.OrderBy(t => t.ActivationTimestamp).FirstOrDefault();
                if (waiting != null)
                {
                    schedule += "<p>Next run: " + WebUtility.HtmlEncode(waiting.ActivationTimestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")) + "</p>";
                }
                string status;
                try
                {
                    var executions = TaskManager?.GetAllExecutions<TaskDirective>(p.Processor.QueueId, p.Processor.TaskType)?.ToList() ?? new List<TaskInfo<TaskDirective>>();
                    status = executions.Count == 0 ? "No executions." : string.Join("<br/>", executions
                        .GroupBy(e => e.State).Select(g => WebUtility.HtmlEncode($"{g.Key.ToString().Replace("MFTaskState", "")}: {g.Count()}")));
                }
                catch (Exception e)
                {
                    status = WebUtility.HtmlEncode("Could not read the queue: " + e.Message);
                }
                table.AddRow().AddCells(name, schedule, status);
            }
            return table;
        }
    }
}
