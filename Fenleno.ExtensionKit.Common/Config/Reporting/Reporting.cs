/*
 * Chooses how a report is delivered and holds the e-mail settings that apply when that choice is
 * Email.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Reporting.Enums;

namespace Fenleno.ExtensionKit.Common.Config.Reporting
{
    /// <summary>
    /// ReportType is nullable, so an unset choice stays null instead of falling back to an enum
    /// member, even though the editor marks it required. EmailReportSettings starts as a new
    /// instance and is shown only when ReportType is Email.
    /// </summary>
    [DataContract]
    public class Reporting
    {

        /// <summary>
        /// Disk or email report.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(ReportType))]
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = true,
            Label = "Report type",
            HelpText = "Save report to the selected path on a disk or send it via email.")]
        public ReportType? ReportType { get; set; }

        /// <summary>
        /// Email report settings.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(EmailReportSettings))]
        [MFiles.VAF.Configuration.JsonConfEditor(
            Label = "Email settings",
            HelpText = "Settings for sending report to e-mail.",
            Hidden = true,
            ShowWhen = @".parent{ ._children{ .key == 'ReportType' && .value == 'Email' } }")]
        public EmailReportSettings EmailReportSettings { get; set; } = new EmailReportSettings();
    }
}
