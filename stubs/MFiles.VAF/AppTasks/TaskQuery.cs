// Stand-in for MFiles.VAF.AppTasks.TaskQuery: a filter over the task manager's tasks (Fenleno.ExtensionKit.Module TriggerBasedModule run-once tasks).
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.AppTasks
{
    /// <summary>A filter over the task manager's tasks by state, task type and queue (Fenleno.ExtensionKit.Module TriggerBasedModule run-once tasks).
    /// Each criterion left unset matches every task.</summary>
    public partial class TaskQuery
    {
        private readonly List<MFTaskState> states = new List<MFTaskState>();
        private readonly List<string> types = new List<string>();
        private readonly List<string> queues = new List<string>();

        public TaskQuery TaskState(params MFTaskState[] taskStates) { if (taskStates != null) states.AddRange(taskStates); return this; }
        public TaskQuery TaskType(params string[] taskTypes) { if (taskTypes != null) types.AddRange(taskTypes.Where(t => t != null)); return this; }
        public TaskQuery Queue(params string[] queueIds) { if (queueIds != null) queues.AddRange(queueIds.Where(q => q != null)); return this; }

        public IEnumerable<TaskInfo<TDirective>> FindTasks<TDirective>(TaskManager taskManager) where TDirective : TaskDirective
        {
            if (taskManager == null) return Enumerable.Empty<TaskInfo<TDirective>>();
            return taskManager.GetAllTasks()
                .Where(t => states.Count == 0 || states.Contains(t.State))
                .Where(t => types.Count == 0 || types.Contains(t.TaskType, StringComparer.OrdinalIgnoreCase))
                .Where(t => queues.Count == 0 || queues.Contains(t.QueueID, StringComparer.OrdinalIgnoreCase))
                .Select(TaskInfo<TDirective>.From)
                .ToList();
        }
    }
}
