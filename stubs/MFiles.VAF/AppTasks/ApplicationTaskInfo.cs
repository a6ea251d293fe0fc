// Stand-in for MFiles.VAF.AppTasks.ApplicationTaskInfo (continued): TaskData (Fenleno.ExtensionKit.Common scheduled rules) and ActivationTime (Fenleno.ExtensionKit.VAF dashboard).
using System;
using System.Text;

namespace MFiles.VAF.AppTasks
{
    public partial class ApplicationTaskInfo
    {
        /// <summary>The stored directive (UTF-8 JSON), as the server hands it out.</summary>
        public byte[] TaskData => DirectiveJson == null ? null : Encoding.UTF8.GetBytes(DirectiveJson);

        /// <summary>When the task is (or was) due to run (Fenleno.ExtensionKit.VAF module dashboard).</summary>
        public DateTime ActivationTime => ActivationTimestamp;
    }
}
