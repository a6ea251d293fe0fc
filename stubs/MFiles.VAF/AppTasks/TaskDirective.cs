// Stand-in for MFiles.VAF.AppTasks.TaskDirective (continued): Parse<T> of stored task data (Fenleno.ExtensionKit.Common scheduled rules).
using System.Text;
using Newtonsoft.Json;

namespace MFiles.VAF.AppTasks
{
    public partial class TaskDirective
    {
        /// <summary>Reads a directive of type T from stored task data (null for no data).</summary>
        public static T Parse<T>(byte[] data) where T : TaskDirective
        {
            if (data == null || data.Length == 0) return null;
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), TaskManager.JsonSettings);
        }
    }
}
