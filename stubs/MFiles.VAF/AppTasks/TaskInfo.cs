// Stand-in for MFiles.VAF.AppTasks.TaskInfo (continued): LatestActivity (Fenleno.ExtensionKit.VAF dashboard).
using System;

namespace MFiles.VAF.AppTasks
{
    public partial class TaskInfo<TDirective>
    {
        /// <summary>When the task last changed: completed, else activated, else created.</summary>
        public DateTime LatestActivity => CompletedTimestamp ?? (ActivationTimestamp > CreatedTimestamp ? ActivationTimestamp : CreatedTimestamp);
    }
}
