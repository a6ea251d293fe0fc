/*
 * Describes where a report is written on disk: a folder and a filename, both given as placeholder
 * text, and optional file-share credentials. The Authentication block is shown in the editor only
 * while UseAuthentication is true. It starts as a new FileShareAuthentication, so a newly
 * constructed instance never holds null there.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.Config.Reporting
{
    [DataContract]
    public class DiskReportSettings
    {
        /// <summary>
        /// Stored under the key Folder; the help text asks for an absolute path.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(Folder))]
        [JsonConfEditor(
            IsRequired = false, 
            Label = "Folder path", 
            HelpText = "Absolute path of folder on disk.")]
        public EkPlaceholderText Folder { get; set; }

        /// <summary>
        /// Optional. Per the help text, an unset name becomes a random unique one, so a rule that
        /// writes several files needs a distinct name for each.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Filename))]
        [JsonConfEditor(
            IsRequired = false, 
            Label = "Filename", 
            HelpText = "File to export to. If not set, file will have a random unique name. If rule generates multiple export files, make sure to specify unique name ")]
        public EkPlaceholderText Filename { get; set; }

        /// <summary>
        /// Use authentication config.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(UseAuthentication))]
        [JsonConfEditor(
            IsRequired = false, 
            Label = "Use authentication", 
            DefaultValue = false,
            HelpText = "User account for authentication.")]
        public virtual bool UseAuthentication { get; set; } = false;

        /// <summary>
        /// Authentication settings.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(Authentication))]
        [JsonConfEditor(IsRequired = false, Label = "Authentication", Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'UseAuthentication' && .value == true } }")]
        public FileShareAuthentication Authentication { get; set; } = new FileShareAuthentication();
    }
}
