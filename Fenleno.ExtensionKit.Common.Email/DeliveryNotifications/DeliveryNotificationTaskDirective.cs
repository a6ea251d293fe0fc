/*
 * Serializable VAF task directive that carries one delivery notification e-mail: the message and
 * reply IDs, the body as Base64 text, the subject, the delivery result and the NVS namespace
 * holding notification records.
 */
using MFiles.VAF.AppTasks;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.DeliveryNotifications
{
    [DataContract]
    public class DeliveryNotificationTaskDirective : TaskDirective
    {
        [DataMember]
        public string MessageId { get; set; }

        /// <summary>
        /// The raw message bytes are held as Base64 so they fit in a string data member.
        /// </summary>
        [DataMember]
        public string MessageBodyBase64 { get; set; }

        [DataMember]
        public string MessageSubject { get; set; }

        [DataMember]
        public string InReplyTo { get; set; }

        [DataMember]
        public string DeliveryResult { get; set; }

        [DataMember]
        public string EmailNotificationsNvsNamespace { get; set; }
    }
}
