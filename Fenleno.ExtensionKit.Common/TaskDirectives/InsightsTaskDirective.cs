/*
 * Task directive carrying a user ID, which is serialized with the directive's data contract.
 */
using MFiles.VAF.AppTasks;
using NLog;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class InsightsTaskDirective : TaskDirective
    {
        /// <summary>
        /// With DataContract, only members marked DataMember are serialized, so UserID is the one
        /// value this class adds.
        /// </summary>
        [DataMember]
        public int UserID { get; set; }

        public InsightsTaskDirective()
        {
        }

        public InsightsTaskDirective(int user)
        {
            this.UserID = user;
        }
    }
}
