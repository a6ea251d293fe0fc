// Stand-in for MFiles.VAF.Common.BackgroundOperationManager (the old VAF background operations).
// RunOnce queues the action in memory; it runs when the host runs the queues
// (VaultApplicationBase.ProcessTaskQueues) or when RunPending() is called.
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.AppTasks;

namespace MFiles.VAF.Common
{
    public partial class BackgroundOperation
    {
        internal Action Action;
        public string Name { get; internal set; }
        public bool Completed { get; internal set; }
        public string Error { get; internal set; }
        public bool IsRunning { get; internal set; }
    }

    public partial class BackgroundOperationManager
    {
        private static readonly List<BackgroundOperationManager> all = new List<BackgroundOperationManager>();
        private readonly List<BackgroundOperation> operations = new List<BackgroundOperation>();

        public BackgroundOperationManager(VaultApplicationBase application) { Application = application; lock (all) all.Add(this); }
        public VaultApplicationBase Application { get; }
        public TaskManager TaskManager => Application?.TaskManager;

        public IEnumerable<BackgroundOperation> GetBackgroundOperations() { lock (operations) return operations.ToList(); }

        public BackgroundOperation RunOnce(string name, Action action)
        {
            var op = new BackgroundOperation { Name = name, Action = action };
            lock (operations) operations.Add(op);
            return op;
        }

        /// <summary>Runs the queued operations; returns how many ran.</summary>
        public int RunPending()
        {
            int n = 0;
            // Operations run one after another on the calling thread, each only when this method
            // is called; in the VAF they run on their own background threads.
            foreach (var op in GetBackgroundOperations().Where(o => !o.Completed && !o.IsRunning))
            {
                op.IsRunning = true;
                try { op.Action?.Invoke(); }
                catch (Exception e) { op.Error = e.Message; SysUtils.ReportErrorToEventLog("Background operation " + op.Name, e); }
                op.IsRunning = false; op.Completed = true; n++;
            }
            return n;
        }

        internal static void RunPendingFor(VaultApplicationBase app)
        {
            List<BackgroundOperationManager> mine;
            lock (all) mine = all.Where(m => m.Application == app || m.Application == null).ToList();
            foreach (var m in mine) m.RunPending();
        }
    }
}
