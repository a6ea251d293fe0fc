using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.EmailAddress;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Email message configuration class
    /// </summary>
    [DataContract]
    public class EmailMessage
    {
        /// <summary>
        /// Both lists start empty rather than null, so reading the body or attachments of a new
        /// instance needs no null check.
        /// </summary>
        private List<EmailBody> _body = new List<EmailBody>();

        private List<Attachment> _attachments = new List<Attachment>();

        /// <summary>
        /// Gets or sets to recipients
        /// </summary>
        [DataMember(Order = 1, Name = "ToRecipients")]
        [JsonConfEditor(Label = "To")]
        public IEnumerable<DynamicEmailAddress> To { get; set; }

        /// <summary>
        /// Gets or sets CC recipients
        /// </summary>
        [DataMember(Order = 2, Name = "CcRecipients")]
        [JsonConfEditor(Label = "CC")]
        public IEnumerable<DynamicEmailAddress> Cc { get; set; }

        /// <summary>
        /// Gets or sets BCC recipients
        /// </summary>
        [DataMember(Order = 3, Name = "BccRecipients")]
        [JsonConfEditor(Label = "BCC")]
        public IEnumerable<DynamicEmailAddress> Bcc { get; set; }

        /// <summary>
        /// Gets or sets subject
        /// </summary>
        [DataMember(Order = 4, Name = nameof(Subject))]
        [JsonConfEditor(
            TypeEditor = "placeholderText",
            IsRequired = false)]
        public virtual string Subject { get; set; }

        /// <summary>
        /// Gets or sets body
        /// </summary>
        [DataMember(Order = 5, Name = nameof(EmailBody))]
        [JsonConfEditor(Label = "Body")]
        public virtual List<EmailBody> EmailBody
        {
            get => _body;
            set => _body = value;
        }

        /// <summary>
        /// Gets or sets attachments
        /// </summary>
        [DataMember(Order = 7, Name = nameof(Attachments))]
        [JsonConfEditor(Label = "Attachments", IsRequired = false)]
        public virtual List<Attachment> Attachments
        {
            get => _attachments;
            set => _attachments = value;
        }
    }
}
