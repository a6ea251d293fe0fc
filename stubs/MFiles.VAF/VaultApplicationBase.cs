// Stand-in for MFiles.VAF.VaultApplicationBase: the base of a vault application. The host calls
// StartOperations(vault) (or Start); the base then subscribes to the in-memory Vault.VaultEvent and
// dispatches events to the [EventHandler], [VaultExtensionMethod] and [StateAction] methods, and owns
// the in-memory task manager (queues run on demand through ProcessTaskQueues()).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace MFiles.VAF
{
    /// <summary>Runs work "in a transaction" (the in-memory vault has none: the action runs against the vault).</summary>
    public interface IVaultTransactionRunner
    {
        void RunTransaction(Action<Vault> action);
    }

    public partial class VaultTransactionRunner : IVaultTransactionRunner
    {
        public VaultTransactionRunner(Vault vault) { Vault = vault; }
        public Vault Vault { get; }
        /// <summary>
        /// The stub opens no transaction and just hands the action the vault, unlike the VAF
        /// runner, which runs the action inside a vault transaction. So if the action fails
        /// partway, the changes it already made stay in place. A null action is ignored.
        /// </summary>
        public void RunTransaction(Action<Vault> action) => action?.Invoke(Vault);
    }

    public abstract partial class VaultApplicationBase
    {
        private readonly object dispatchLock = new object();
        private List<(MethodInfo Method, EventHandlerAttribute Attr)> eventHandlers;
        private List<(MethodInfo Method, VaultExtensionMethodAttribute Attr)> extensionMethods;
        private List<(MethodInfo Method, StateActionAttribute Attr)> stateActions;
        private Vault subscribedVault;

        protected VaultApplicationBase()
        {
            ApplicationDefinition.LoadFrom(GetType().Assembly);
        }

        /// <summary>The vault connection the application keeps.</summary>
        public Vault PermanentVault { get; protected set; }
        /// <summary>The licence (always refusing in this build).</summary>
        public IApplicationLicense License { get; protected set; }
        public TaskManager TaskManager { get; protected set; }
        public TaskQueueResolver TaskQueueResolver { get; protected set; }
        public string EventSourceIdentifier { get; protected set; } = ApplicationDefinition.Name;
        public bool IsStarted { get; private set; }
        /// <summary>Errors thrown by After* handlers (they do not abort the operation); the host may print them.</summary>
        public List<string> HandlerErrors { get; } = new List<string>();

        // ----- lifecycle (called by the host) -----
        public virtual void Install(Vault vaultSrc) { }
        public virtual void Uninstall(Vault vaultSrc) { }

        /// <summary>Hands the licence text in (stored; the licence never validates).</summary>
        public virtual void SetApplicationLicense(string license)
        {
            if (License == null) License = new LicenseManagerBase<object>();
            License.LicenseText = license;
            if (PermanentVault != null) License.Evaluate(PermanentVault);
        }

        /// <summary>Called by the host when the vault comes online.</summary>
        public virtual void StartOperations(Vault vaultPersistent)
        {
            PermanentVault = vaultPersistent ?? throw new ArgumentNullException(nameof(vaultPersistent));
            if (License == null) License = new LicenseManagerBase<object>();
            ApplicationRunningStatus = ApplicationRunningStatus.starting;
            InitializeApplication(vaultPersistent);
            InitializeTaskManager();
            Subscribe(vaultPersistent);
            StartApplication();
            IsStarted = true;
            ApplicationRunningStatus = ApplicationRunningStatus.started;
        }

        /// <summary>Called by the host when the vault goes offline.</summary>
        public virtual void StopOperations(Vault vaultPersistent)
        {
            ApplicationRunningStatus = ApplicationRunningStatus.stopping;
            UninitializeApplication(vaultPersistent ?? PermanentVault);
            Unsubscribe();
            IsStarted = false;
            ApplicationRunningStatus = ApplicationRunningStatus.stopped;
        }

        protected virtual void InitializeApplication(Vault vault) { }
        protected virtual void UninitializeApplication(Vault vault) { }
        protected virtual void StartApplication() { }

        // ----- task queues -----
        protected virtual IVaultTransactionRunner GetTransactionRunner() => new VaultTransactionRunner(PermanentVault);
        protected virtual TaskManager CreateTaskManager() => new TaskManager(this, GetType().Namespace, PermanentVault, GetTransactionRunner());
        protected virtual void InitializeTaskManager()
        {
            if (TaskQueueResolver == null) TaskQueueResolver = new TaskQueueResolver(this);
            if (TaskManager == null) TaskManager = CreateTaskManager();
            foreach (var queueId in TaskQueueResolver.GetQueues())
                TaskManager.RegisterQueue(queueId);
        }
        /// <summary>Host: runs every due task of every queue now. Returns the tasks that ran (with their State/Result/Error).</summary>
        public virtual List<ApplicationTaskInfo> ProcessTaskQueues(bool includeFuture = false)
        {
            BackgroundOperationManager.RunPendingFor(this);
            return TaskManager?.ProcessAllQueues(includeFuture) ?? new List<ApplicationTaskInfo>();
        }

        // ----- event dispatch -----
        private void Subscribe(Vault vault)
        {
            Unsubscribe();
            FindHandlers();
            subscribedVault = vault;
            vault.VaultEvent += OnVaultEvent;
        }
        private void Unsubscribe()
        {
            if (subscribedVault != null) subscribedVault.VaultEvent -= OnVaultEvent;
            subscribedVault = null;
        }

        private void FindHandlers()
        {
            var methods = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(EventHandlerEnvironment)).ToList();
            eventHandlers = methods.SelectMany(m => m.GetCustomAttributes<EventHandlerAttribute>(true).Select(a => (m, a)))
                .OrderBy(x => x.a.Priority).ToList();
            extensionMethods = methods.SelectMany(m => m.GetCustomAttributes<VaultExtensionMethodAttribute>(true).Select(a => (m, a))).ToList();
            stateActions = methods.SelectMany(m => m.GetCustomAttributes<StateActionAttribute>(true).Select(a => (m, a))).ToList();
        }

        /// <summary>Dispatches one vault event. Before* handlers' exceptions propagate (abort the operation).</summary>
        protected virtual void OnVaultEvent(object sender, VaultEventArgs args)
        {
            if (args == null) return;
            var env = new EventHandlerEnvironment(args);
            if (args.EventType == MFEventHandlerType.MFEventHandlerVaultExtensionMethod)
            {
                foreach (var (m, a) in extensionMethods.Where(x => string.Equals(x.Attr.MethodName, args.ExtensionMethodName, StringComparison.Ordinal)))
                {
                    // Every handler registered under the requested method name runs in turn. A
                    // string result overwrites any earlier Output, while a non-string or null
                    // result leaves Output as it was.
                    var r = Invoke(m, env, true);
                    if (r is string s) args.Output = s;
                    args.Handled = true;
                }
                return;
            }
            if (args.EventType == MFEventHandlerType.MFEventHandlerStateAction)
            {
                foreach (var (m, a) in stateActions)
                {
                    var state = new MFIdentifier(a.Alias);
                    if (state.TryResolve(args.Vault, typeof(State)) && state.ID == args.StateID)
                        Invoke(m, env, true);
                }
                return;
            }
            bool before = args.EventType.ToString().StartsWith("MFEventHandlerBefore", StringComparison.Ordinal);
            foreach (var (m, a) in eventHandlers.Where(x => x.Attr.EventType == args.EventType))
            {
                if (!Matches(a, env)) continue;
                // Only event types whose names start with MFEventHandlerBefore rethrow. Any other
                // handler's exception is added to HandlerErrors and logged, and the loop goes on
                // to the next handler. In M-Files, by contrast, an exception thrown from an After
                // event handler also cancels the operation.
                Invoke(m, env, before);
            }
        }

        private bool Matches(EventHandlerAttribute a, EventHandlerEnvironment env)
        {
            if (a.ObjectType >= 0 && (env.ObjVer == null || env.ObjVer.Type != a.ObjectType)) return false;
            if (!string.IsNullOrEmpty(a.Class))
            {
                var id = new MFIdentifier(a.Class);
                if (!id.TryResolve(env.Vault, typeof(ObjectClass)) || env.ObjVerEx == null || env.ObjVerEx.Class != id.ID) return false;
            }
            return true;
        }

        private object Invoke(MethodInfo m, EventHandlerEnvironment env, bool rethrow)
        {
            try { return m.Invoke(this, new object[] { env }); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                if (rethrow) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                lock (HandlerErrors) HandlerErrors.Add($"{m.Name} ({env.EventType}): {e.InnerException.Message}");
                SysUtils.ReportErrorToEventLog(EventSourceIdentifier, $"Error in {m.Name} handling {env.EventType}", e.InnerException);
                return null;
            }
        }
    }
}
