/*
 * Reuses the e-mail message configuration for sending reports, adds a selectable mail server and
 * drops attachments and body from the stored contract.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common.Config.Environments;
using MailServerEnvironment = Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment;

using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Reporting
{
    [DataContract]
    public class EmailReportSettings : EmailMessage
    {
        /// <summary>
        /// The editor offers the entries from MailServerEnvironment.MailServerOptions, and the
        /// chosen entry is kept as a plain string.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(MailServer))]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, TypeEditor = "options",
            Label = "Mail server", HelpText = "Select E-mail server settings from environments.")]
        [ValueOptions(typeof(MailServerEnvironment.MailServerOptions))]
        public string MailServer { get; set; }

        /// <summary>
        /// Overridden to carry IgnoreDataMember, so attachments, like EmailBody below, are neither
        /// saved nor loaded with this configuration.
        /// </summary>
        [IgnoreDataMember]
        public override List<Attachment> Attachments { get; set; }

        [IgnoreDataMember]
        public override List<EmailBody> EmailBody { get; set; } = new List<EmailBody>();
    }
}
