/*
 * Settings for writing an export file to a disk folder: folder path, filename, overwrite behaviour
 * and optional credentials for a file share. FileMode derives the System.IO open mode from
 * Overwrite and is kept out of serialization. The editor shows the FileShareAuthentication block
 * only while UseAuthentication is true.
 */
using System.IO;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Disk
{
    [DataContract]
    public class DiskExportDestination
    {
        [DataMember(Order = 1, Name = "Folder")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "Folder path", HelpText = "Absolute path of folder to export to.")]
        public string Folder { get; set; }

        [DataMember(Order = 2, Name = "Filename")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "Filename", HelpText = "File to export to. If not set, file will have a random unique name. If rule generates multiple export files, make sure to specify unique name (eq. by adding object id in filename).")]
        public string Filename { get; set; }

        [DataMember(Order = 3, Name = "Overwrite")]
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Overwrite", HelpText = "Overwrite any existing files.")]
        public bool Overwrite { get; set; } = true;

        /// <summary>
        /// Overwrite true gives FileMode.Create, which replaces an existing file. False gives
        /// FileMode.CreateNew, which makes opening fail with an IOException when the file already
        /// exists.
        /// </summary>
        [IgnoreDataMember]
        public FileMode FileMode => Overwrite == true ? FileMode.Create : FileMode.CreateNew;

        [DataMember(Order = 4, Name = "UseAuthentication")]
        [JsonConfEditor(IsRequired = false, Label = "Use authentication", DefaultValue = false, HelpText = "Specify user account for authentication.")]
        public bool UseAuthentication { get; set; } = false;

        /// <summary>
        /// Starts as an empty instance, so the property is not null on a new object even while
        /// UseAuthentication is false.
        /// </summary>
        [DataMember(Order = 4, Name = "Authentication")]
        [JsonConfEditor(IsRequired = false, Label = "Authentication", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'UseAuthentication' && .value == true } }")]
        public FileShareAuthentication Authentication { get; set; } = new FileShareAuthentication();
    }

    [DataContract]
    public class FileShareAuthentication
    {
        [DataMember(Order = 0, Name = "Domain")]
        [JsonConfEditor(IsRequired = false, Label = "Domain")]
        public string Domain { get; set; }
        [DataMember(Order = 1, Name = "Username")]
        [JsonConfEditor(IsRequired = false, Label = "Username")]
        public string Username { get; set; }
        /// <summary>
        /// Marks this member as a password for the configuration framework, unlike Domain and
        /// Username.
        /// </summary>
        [Security(IsPassword = true)]
        [DataMember(Order = 2, Name = "Password")]
        [JsonConfEditor(IsRequired = false, Label = "Password")]
        public string Password { get; set; }
    }
}
