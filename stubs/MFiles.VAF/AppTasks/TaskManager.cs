// Stand-in for MFiles.VAF.AppTasks.TaskManager: an in-memory task store. AddTask queues a task (the
// directive is kept as JSON, as the server would store it); ProcessAllQueues() runs the due tasks
// through the [TaskProcessor] methods found by the application's TaskQueueResolver and records results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MFilesAPI;
using Newtonsoft.Json;

namespace MFiles.VAF.AppTasks
{
    public partial class TaskManager
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None, NullValueHandling = NullValueHandling.Include };
        private readonly List<ApplicationTaskInfo> tasks = new List<ApplicationTaskInfo>();
        private readonly Dictionary<string, TaskQueue> queues = new Dictionary<string, TaskQueue>(StringComparer.OrdinalIgnoreCase);
        private readonly object sync = new object();
        private int nextId;

        public TaskManager(VaultApplicationBase vaultApplication, string id, Vault permanentVault, IVaultTransactionRunner transactionRunner = null)
        {
            VaultApplication = vaultApplication;
            Id = id;
            Vault = permanentVault;
            TransactionRunner = transactionRunner;
            if (permanentVault?.ApplicationTaskOperations != null)
                permanentVault.ApplicationTaskOperations.TaskQueueDestroyed += (sender, queueId) => DropQueue(queueId);
        }

        /// <summary>The server destroyed the queue: its tasks and settings go.</summary>
        private void DropQueue(string queueId)
        {
            lock (sync)
            {
                tasks.RemoveAll(t => string.Equals(t.QueueID, queueId, StringComparison.OrdinalIgnoreCase));
                queues.Remove(queueId ?? "");
            }
        }

        public VaultApplicationBase VaultApplication { get; }
        public string Id { get; }
        public Vault Vault { get; protected set; }
        public IVaultTransactionRunner TransactionRunner { get; }
        /// <summary>Where processors are looked up (defaults to the application's).</summary>
        public TaskQueueResolver Resolver { get; set; }

        public event EventHandler<TaskManagerEventArgs> TaskEvent;

        private TaskQueueResolver CurrentResolver => Resolver ?? VaultApplication?.TaskQueueResolver;

        public TaskQueue GetQueue(string queueId)
        {
            if (string.IsNullOrEmpty(queueId)) return null;
            lock (sync)
            {
                if (!queues.TryGetValue(queueId, out var q))
                {
                    if (CurrentResolver?.GetQueues().Contains(queueId, StringComparer.OrdinalIgnoreCase) != true) return null;
                    q = queues[queueId] = new TaskQueue(queueId, new TaskQueueSettings());
                    Vault?.ApplicationTaskOperations?.RegisterTaskQueue(queueId);
                }
                return q;
            }
        }
        public void RegisterQueue(string queueId, TaskQueueSettings settings = null)
        {
            lock (sync) if (!queues.ContainsKey(queueId)) queues[queueId] = new TaskQueue(queueId, settings ?? new TaskQueueSettings());
            CurrentResolver?.AddQueue(queueId);
            Vault?.ApplicationTaskOperations?.RegisterTaskQueue(queueId);
        }

        /// <summary>Queues a task; returns its id.</summary>
        public virtual string AddTask(Vault vault, string queueId, string taskType, TaskDirective directive = null, DateTime? activationTimestamp = null)
        {
            if (string.IsNullOrEmpty(queueId)) throw new ArgumentNullException(nameof(queueId));
            if (string.IsNullOrEmpty(taskType)) throw new ArgumentNullException(nameof(taskType));
            var t = new ApplicationTaskInfo
            {
                QueueID = queueId, TaskType = taskType, State = MFTaskState.MFTaskStateWaiting,
                CreatedTimestamp = DateTime.UtcNow,
                ActivationTimestamp = (activationTimestamp ?? DateTime.UtcNow).ToUniversalTime(),
                DirectiveType = directive?.GetType(),
                DirectiveJson = directive == null ? null : JsonConvert.SerializeObject(directive, directive.GetType(), JsonSettings)
            };
            // The task lives only in this in-memory list, not in the vault's server-side queue as
            // in VAF, so it does not outlive this TaskManager.
            lock (sync) { t.TaskID = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"; nextId++; tasks.Add(t); }
            Raise(TaskManagerEventType.TaskAdded_v10, t, null);
            return t.TaskID;
        }

        public IEnumerable<TaskInfo<TDirective>> GetAllExecutions<TDirective>(string queueId, string taskType = null) where TDirective : TaskDirective
        {
            lock (sync)
                return tasks.Where(t => string.Equals(t.QueueID, queueId, StringComparison.OrdinalIgnoreCase)
                                     && (taskType == null || string.Equals(t.TaskType, taskType, StringComparison.OrdinalIgnoreCase)))
                            .Select(TaskInfo<TDirective>.From).ToList();
        }
        public IEnumerable<TaskInfo<TDirective>> GetPendingExecutions<TDirective>(string queueId, string taskType = null, bool skipExecutingTasks = true) where TDirective : TaskDirective
            => GetAllExecutions<TDirective>(queueId, taskType).Where(t => t.State == MFTaskState.MFTaskStateWaiting || (!skipExecutingTasks && t.State == MFTaskState.MFTaskStateInProgress)).ToList();
        public IEnumerable<TaskInfo<TDirective>> GetExecutions<TDirective>(string queueId, string taskType, params MFTaskState[] states) where TDirective : TaskDirective
            => GetAllExecutions<TDirective>(queueId, taskType).Where(t => states == null || states.Length == 0 || states.Contains(t.State)).ToList();
        /// <summary>Every task of every queue (copies).</summary>
        public IReadOnlyList<ApplicationTaskInfo> GetAllTasks() { lock (sync) return tasks.ToList(); }

        private ApplicationTaskInfo Find(string taskId) { lock (sync) return tasks.FirstOrDefault(t => t.TaskID == taskId); }

        public void CancelWaitingTask(Vault vault, string taskId)
        {
            var t = Find(taskId);
            if (t == null || t.State != MFTaskState.MFTaskStateWaiting) return;
            t.State = MFTaskState.MFTaskStateCanceled; t.Result = TaskProcessingJobResult.Cancelled; t.CompletedTimestamp = DateTime.UtcNow;
            Raise(TaskManagerEventType.TaskCancelled_v10, t, null);
        }
        public void CancelActiveTask(Vault vault, string taskId)
        {
            var t = Find(taskId);
            if (t == null) return;
            if (t.State == MFTaskState.MFTaskStateWaiting) { CancelWaitingTask(vault, taskId); return; }
            if (t.State == MFTaskState.MFTaskStateInProgress) t.CancellationRequested = true;
        }
        public void CancelAllFutureExecutions(string queueId, string taskType = null, bool includeCurrentlyExecuting = false, Vault vault = null)
        {
            foreach (var t in GetAllTasks().Where(t => string.Equals(t.QueueID, queueId, StringComparison.OrdinalIgnoreCase)
                && (taskType == null || string.Equals(t.TaskType, taskType, StringComparison.OrdinalIgnoreCase))))
            {
                if (t.State == MFTaskState.MFTaskStateWaiting) CancelWaitingTask(vault, t.TaskID);
                else if (includeCurrentlyExecuting && t.State == MFTaskState.MFTaskStateInProgress) t.CancellationRequested = true;
            }
        }

        /// <summary>
        /// Runs every waiting task that is due (activation time reached; with includeFuture, also the future
        /// ones that exist when the call starts) through its processor, until none is left. Tasks added while
        /// running are run too when due. Returns the tasks that were run.
        /// </summary>
        public List<ApplicationTaskInfo> ProcessAllQueues(bool includeFuture = false, int maxRuns = 1000)
        {
            var run = new List<ApplicationTaskInfo>();
            var futureAllowed = includeFuture ? new HashSet<string>(GetAllTasks().Where(t => t.State == MFTaskState.MFTaskStateWaiting).Select(t => t.TaskID)) : new HashSet<string>();
            var tried = new HashSet<string>();
            while (run.Count < maxRuns)
            {
                ApplicationTaskInfo next;
                lock (sync)
                    next = tasks.Where(t => t.State == MFTaskState.MFTaskStateWaiting && !tried.Contains(t.TaskID)
                                          && (t.ActivationTimestamp <= DateTime.UtcNow || futureAllowed.Contains(t.TaskID)))
                                .OrderBy(t => t.ActivationTimestamp).ThenBy(t => t.CreatedTimestamp).FirstOrDefault();
                if (next == null) break;
                tried.Add(next.TaskID);
                RunTask(next);
                run.Add(next);
            }
            return run;
        }

        /// <summary>Runs one task now (whatever its activation time).</summary>
        public TaskProcessingJobResult RunTask(ApplicationTaskInfo task)
        {
            var processor = CurrentResolver?.GetProcessor(task.QueueID, task.TaskType);
            task.Attempts++;
            if (processor == null)
            {
                task.State = MFTaskState.MFTaskStateFailed; task.Result = TaskProcessingJobResult.Fatal;
                task.Error = $"No task processor is registered for task type '{task.TaskType}' in queue '{task.QueueID}'.";
                task.CompletedTimestamp = DateTime.UtcNow;
                Raise(TaskManagerEventType.TaskCompleted_v10, task, task.Result);
                return task.Result.Value;
            }
            task.State = MFTaskState.MFTaskStateInProgress;
            Raise(TaskManagerEventType.TaskStarted_v10, task, null);
            TaskProcessingJobResult result;
            try
            {
                var directive = string.IsNullOrEmpty(task.DirectiveJson) ? null
                    : JsonConvert.DeserializeObject(task.DirectiveJson, task.DirectiveType != null && processor.DirectiveType.IsAssignableFrom(task.DirectiveType) ? task.DirectiveType : processor.DirectiveType, JsonSettings);
                var jobType = typeof(TaskProcessingJob<>).MakeGenericType(processor.DirectiveType);
                // The processor's TransactionMode is ignored in the stub: the job gets the
                // permanent vault directly, and Commit just runs its action, whereas VAF wraps
                // processing in a transaction according to the mode.
                var job = Activator.CreateInstance(jobType, Vault ?? VaultApplication?.PermanentVault, task, directive);
                // The processor runs synchronously on the caller's thread, so ProcessAllQueues
                // returns only after every selected task has finished; VAF runs processors on its
                // own background threads.
                processor.Method.Invoke(processor.Target, new[] { job });
                result = task.CancellationRequested ? TaskProcessingJobResult.Cancelled : TaskProcessingJobResult.Success;
                task.State = task.CancellationRequested ? MFTaskState.MFTaskStateCanceled : MFTaskState.MFTaskStateCompleted;
                task.Error = null;
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : e;
                task.Error = inner.GetType().Name + ": " + inner.Message;
                result = TaskProcessingJobResult.HadError;
                var code = inner is System.Runtime.InteropServices.ExternalException ee ? "0x" + ee.ErrorCode.ToString("X8") : null;
                var behavior = processor.ExceptionBehaviors.FirstOrDefault(b => b.ErrorCodes.Length == 0
                    || b.ErrorCodes.Any(c => (code != null && string.Equals(c, code, StringComparison.OrdinalIgnoreCase)) || inner.Message.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0));
                if (behavior != null) result = behavior.Result;
                if (result == TaskProcessingJobResult.Retry && task.Attempts < 3)
                    task.State = MFTaskState.MFTaskStateWaiting;   // runs again on the next ProcessAllQueues call
                else
                    task.State = MFTaskState.MFTaskStateFailed;
                if (result == TaskProcessingJobResult.CancelQueue) CancelAllFutureExecutions(task.QueueID);
            }
            task.Result = result;
            if (task.State != MFTaskState.MFTaskStateWaiting) task.CompletedTimestamp = DateTime.UtcNow;
            Raise(TaskManagerEventType.TaskCompleted_v10, task, result);
            return result;
        }

        protected void Raise(TaskManagerEventType type, ApplicationTaskInfo task, TaskProcessingJobResult? result)
        {
            var handler = TaskEvent;
            if (handler == null) return;
            handler(this, new TaskManagerEventArgs
            {
                EventType = type, Queues = new List<string> { task.QueueID }, Tasks = new List<ApplicationTaskInfo> { task }, JobResult = result
            });
        }
    }
}
