// Stand-in for MFiles.VAF.AppTasks (the VAF task queues). Queues are kept in memory; nothing runs in
// the background: the host calls TaskManager.ProcessAllQueues() (or VaultApplicationBase.ProcessTaskQueues())
// which runs every due task through its [TaskProcessor] method and records the result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MFilesAPI;
using Newtonsoft.Json;

namespace MFiles.VAF.AppTasks
{
    /// <summary>Base class of the data handed to a task.</summary>
    [DataContract]
    public partial class TaskDirective
    {
        public virtual string GetDisplayName() => GetType().Name;
    }

    public enum TaskProcessingJobResult { Success, HadError, Expired, Retry, Fatal, FailJob, FailImmediately, CancelQueue, Cancelled }
    public enum TransactionMode { Full, Unsafe, Detached, Unattended, Hybrid, Isolated }
    public enum TaskManagerEventType { TaskAdded_v10, TaskStarted_v10, TaskCompleted_v10, TaskCancelled_v10, TaskUpdated_v10 }

    /// <summary>Marks a method (taking ITaskProcessingJob&lt;TDirective&gt;) as the processor of a task type in a queue.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class TaskProcessorAttribute : Attribute
    {
        public TaskProcessorAttribute(string queueId, string taskType) { QueueId = queueId; TaskType = taskType; }
        public string QueueId { get; }
        public string TaskType { get; }
        public TransactionMode TransactionMode { get; set; } = TransactionMode.Full;
        /// <summary>
        /// These concurrency limits, like those on TaskQueueAttribute and TaskQueueSettings, are
        /// stored but never read here: the stub runs one task at a time on the calling thread,
        /// whereas VAF can run several tasks of a queue at once up to the limit.
        /// </summary>
        public int MaxConcurrency { get; set; } = 1;
        public Type DirectiveType { get; set; }
    }

    /// <summary>Says what happens to a task whose processor throws an exception carrying one of the given codes.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public partial class TaskExceptionBehaviorAttribute : Attribute
    {
        public TaskExceptionBehaviorAttribute(TaskProcessingJobResult result, params string[] errorCodes) { Result = result; ErrorCodes = errorCodes ?? new string[0]; }
        public TaskProcessingJobResult Result { get; }
        public string[] ErrorCodes { get; }
        public int RetryDelaySeconds { get; set; }
    }

    /// <summary>Declares a task queue on a static string field of the application.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public partial class TaskQueueAttribute : Attribute
    {
        public TaskQueueAttribute() { }
        public TaskQueueAttribute(string queueId) { QueueId = queueId; }
        public string QueueId { get; }
        public int MaxConcurrency { get; set; } = 1;
    }

    public partial class TaskQueueSettings
    {
        public int MaxConcurrency { get; set; } = 1;
        /// <summary>
        /// No poller reads this interval in the stub; waiting tasks run only when the host calls
        /// ProcessAllQueues or RunTask, unlike VAF, which polls its queues in the background.
        /// </summary>
        public TimeSpan TaskPollInterval { get; set; } = TimeSpan.FromSeconds(10);
        public TaskQueueSettings Clone() => (TaskQueueSettings)MemberwiseClone();
    }

    /// <summary>One task of a queue.</summary>
    public partial class ApplicationTaskInfo
    {
        public string TaskID { get; set; }
        public string TaskId => TaskID;
        public string QueueID { get; set; }
        public string TaskType { get; set; }
        public MFTaskState State { get; set; } = MFTaskState.MFTaskStateWaiting;
        public DateTime ActivationTimestamp { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public DateTime? CompletedTimestamp { get; set; }
        public TaskProcessingJobResult? Result { get; set; }
        public string Error { get; set; }
        public int Attempts { get; set; }
        public bool CancellationRequested { get; set; }
        public Type DirectiveType { get; set; }
        public string DirectiveJson { get; set; }
        public string LatestStatus { get; set; }
        public override string ToString() => $"{TaskID} {QueueID}/{TaskType} {State}";

        public T GetDirective<T>() where T : TaskDirective
        {
            if (string.IsNullOrEmpty(DirectiveJson)) return null;
            var t = DirectiveType != null && typeof(T).IsAssignableFrom(DirectiveType) ? DirectiveType : typeof(T);
            return (T)JsonConvert.DeserializeObject(DirectiveJson, t, TaskManager.JsonSettings);
        }
    }

    public partial class TaskInfo<TDirective> : ApplicationTaskInfo where TDirective : TaskDirective
    {
        public TDirective Directive { get; set; }
        public static TaskInfo<TDirective> From(ApplicationTaskInfo t)
        {
            var r = new TaskInfo<TDirective>
            {
                TaskID = t.TaskID, QueueID = t.QueueID, TaskType = t.TaskType, State = t.State, ActivationTimestamp = t.ActivationTimestamp,
                CreatedTimestamp = t.CreatedTimestamp, CompletedTimestamp = t.CompletedTimestamp, Result = t.Result, Error = t.Error,
                Attempts = t.Attempts, CancellationRequested = t.CancellationRequested, DirectiveType = t.DirectiveType,
                DirectiveJson = t.DirectiveJson, LatestStatus = t.LatestStatus
            };
            try { r.Directive = t.GetDirective<TDirective>(); } catch (Exception) { r.Directive = null; }
            return r;
        }
    }

    public interface ITaskProcessingJob<out TDirective> where TDirective : TaskDirective
    {
        Vault Vault { get; }
        TDirective Directive { get; }
        ApplicationTaskInfo TaskInfo { get; }
        bool IsTaskCancellationRequested { get; }
        void Commit(Action<Vault> action);
        void Update(string status = null, int? percentage = null);
    }

    public partial class TaskProcessingJob<TDirective> : ITaskProcessingJob<TDirective> where TDirective : TaskDirective
    {
        public TaskProcessingJob(Vault vault, ApplicationTaskInfo info, TDirective directive) { Vault = vault; TaskInfo = info; Directive = directive; }
        public Vault Vault { get; }
        public TDirective Directive { get; }
        public ApplicationTaskInfo TaskInfo { get; }
        public bool IsTaskCancellationRequested => TaskInfo.CancellationRequested;
        public bool Committed { get; private set; }
        /// <summary>Runs the action against the vault (the in-memory vault has no transactions).</summary>
        public void Commit(Action<Vault> action) { action?.Invoke(Vault); Committed = true; }
        public void Update(string status = null, int? percentage = null) { TaskInfo.LatestStatus = percentage == null ? status : $"{status} ({percentage}%)"; }
    }

    public partial class TaskManagerEventArgs : EventArgs
    {
        public TaskManagerEventType EventType { get; set; }
        public List<string> Queues { get; set; } = new List<string>();
        public List<ApplicationTaskInfo> Tasks { get; set; } = new List<ApplicationTaskInfo>();
        public TaskProcessingJobResult? JobResult { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>A registered processor: queue, task type and the method that runs it.</summary>
    public partial class Processor
    {
        public string QueueId { get; set; }
        public string Type { get; set; }
        public TransactionMode TransactionMode { get; set; }
        public MethodInfo Method { get; set; }
        public object Target { get; set; }
        public Type DirectiveType { get; set; }
        public TaskExceptionBehaviorAttribute[] ExceptionBehaviors { get; set; } = new TaskExceptionBehaviorAttribute[0];
    }

    /// <summary>Finds the queues and the [TaskProcessor] methods of an object (the application).</summary>
    public partial class TaskQueueResolver
    {
        private readonly Dictionary<string, List<Processor>> queues = new Dictionary<string, List<Processor>>(StringComparer.OrdinalIgnoreCase);

        public TaskQueueResolver() { }
        public TaskQueueResolver(object target) { Include(target); }

        public void Include(object target)
        {
            if (target == null) return;
            foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (var a in m.GetCustomAttributes<TaskProcessorAttribute>(true))
                {
                    var p = m.GetParameters();
                    Type dt = a.DirectiveType ?? typeof(TaskDirective);
                    if (p.Length == 1 && p[0].ParameterType.IsGenericType && p[0].ParameterType.GetGenericTypeDefinition() == typeof(ITaskProcessingJob<>))
                        dt = p[0].ParameterType.GetGenericArguments()[0];
                    AddProcessor(new Processor
                    {
                        QueueId = a.QueueId, Type = a.TaskType, TransactionMode = a.TransactionMode, Method = m, Target = m.IsStatic ? null : target,
                        DirectiveType = dt, ExceptionBehaviors = m.GetCustomAttributes<TaskExceptionBehaviorAttribute>(true).ToArray()
                    });
                }
        }

        public void AddQueue(string queueId) { if (!queues.ContainsKey(queueId)) queues[queueId] = new List<Processor>(); }
        public void AddProcessor(Processor p)
        {
            AddQueue(p.QueueId);
            queues[p.QueueId].RemoveAll(x => string.Equals(x.Type, p.Type, StringComparison.OrdinalIgnoreCase));
            queues[p.QueueId].Add(p);
        }
        public IEnumerable<string> GetQueues() => queues.Keys.ToList();
        public IEnumerable<Processor> GetProcessors(string queueId) => queues.TryGetValue(queueId ?? "", out var l) ? l.ToList() : Enumerable.Empty<Processor>();
        public Processor GetProcessor(string queueId, string taskType) => GetProcessors(queueId).FirstOrDefault(p => string.Equals(p.Type, taskType, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A queue as seen through TaskManager.GetQueue.</summary>
    public partial class TaskQueue
    {
        internal TaskQueue(string id, TaskQueueSettings settings) { Id = id; settings_ = settings; }
        private TaskQueueSettings settings_;
        public string Id { get; }
        public TaskQueueSettings GetSettings() => settings_.Clone();
        public void UpdateSettings(TaskQueueSettings settings) { if (settings != null) settings_ = settings.Clone(); }
    }
}
