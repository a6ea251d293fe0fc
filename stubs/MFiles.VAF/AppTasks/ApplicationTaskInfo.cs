// Stand-in for MFiles.VAF.AppTasks.ApplicationTaskInfo (continued): TaskData (026 scheduled rules) and ActivationTime (007 dashboard).
using System;
using System.Text;

namespace MFiles.VAF.AppTasks
{
    public partial class ApplicationTaskInfo
    {
        /// <summary>The stored directive (UTF-8 JSON), as the server hands it out.</summary>
        public byte[] TaskData => DirectiveJson == null ? null : Encoding.UTF8.GetBytes(DirectiveJson);

        /// <summary>When the task is (or was) due to run (007 module dashboard).</summary>
        public DateTime ActivationTime => ActivationTimestamp;
    }
}
