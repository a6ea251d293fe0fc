/*
 * E-mail destination for reports that reuses the shared EmailMessage settings. It overrides
 * EmailBody and Attachments only to give them report-specific editor labels and help text, and
 * both start as empty lists.
 */
using Fenleno.ExtensionKit.Common.Email.Config;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Email
{
    [DataContract]
    public class EmailExportDestination : EmailMessage
    {
        [DataMember(Order = 6, Name = "EmailBody")]
        [JsonConfEditor(Label = "Body", IsRequired = false, HelpText = "If report is html document, this setting is ignored.")]
        public override List<EmailBody> EmailBody { get; set; } = new List<EmailBody>();

        [DataMember(Order = 7, Name = "Attachments")]
        [JsonConfEditor(Label = "Additional attachments", IsRequired = false, HelpText = "If report is MS Word or Excel document, it will be sent as e-mail attachment. Configure any additional attachments here.")]
        public override List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }
}
