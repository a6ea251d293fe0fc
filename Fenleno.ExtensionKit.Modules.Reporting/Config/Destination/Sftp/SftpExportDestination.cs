/*
 * Settings for uploading an export file to an SFTP server: host, port, username, password, remote
 * path, filename and overwrite behaviour. Text fields use the placeholder text editor. FileMode
 * maps Overwrite to a System.IO mode the same way the disk destination does.
 */
using System.IO;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Sftp
{
    [DataContract]
    public class SftpExportDestination
    {
        [DataMember(Order = 1, Name = "Host")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "Host", HelpText = "Host name or IP address of the SFTP server to export to.")]
        public string Host { get; set; }

        /// <summary>
        /// Held as a string, so code that needs a numeric port must parse it; the editor's default
        /// value is the number 22.
        /// </summary>
        [DataMember(Order = 2, Name = "Port")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, DefaultValue = 22, IsRequired = false, Label = "Server port", HelpText = "Port of the server to export to. Port 22 is by default.")]
        public string Port { get; set; }

        [DataMember(Order = 3, Name = "Username")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "Username", HelpText = "Username of the user you wan't to use for exporting.")]
        public string Username { get; set; }

        [DataMember(Order = 4, Name = "Password")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "Password", HelpText = "Password of the user you wan't to use for exporting.")]
        public string Password { get; set; }

        [DataMember(Order = 5, Name = "Path")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "File path", HelpText = "Absolute path on server to export to.")]
        public string Path { get; set; }

        [DataMember(Order = 6, Name = "Filename")]
        [JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText, IsRequired = false, Label = "Filename", HelpText = "File to export to. If not set, file will have a random unique name. If rule generates multiple export files, make sure to specify unique name (eq. by adding object id in filename).")]
        public string Filename { get; set; }

        /// <summary>
        /// Defaults to true both in the editor and on construction.
        /// </summary>
        [DataMember(Order = 7, Name = "Overwrite")]
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Overwrite", HelpText = "Overwrite any existing files.")]
        public bool Overwrite { get; set; } = true;

        /// <summary>
        /// True gives FileMode.Create, which replaces an existing file, and false gives
        /// FileMode.CreateNew, which fails if it exists; being derived, it is not serialized.
        /// </summary>
        [IgnoreDataMember]
        public FileMode FileMode => Overwrite == true ? FileMode.Create : FileMode.CreateNew;
    }
}
