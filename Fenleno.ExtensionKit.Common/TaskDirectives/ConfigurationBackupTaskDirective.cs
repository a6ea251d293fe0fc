/*
 * Task directive carrying a single serialized member, a user ID, for a configuration backup task.
 */
using System.Runtime.Serialization;
using MFiles.VAF.AppTasks;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class ConfigurationBackupTaskDirective : TaskDirective
    {
        [DataMember]
        public int UserID { get; set; }

        public ConfigurationBackupTaskDirective() { }

        public ConfigurationBackupTaskDirective(int user) : this()
        {
            UserID = user;
        }

    }
}
