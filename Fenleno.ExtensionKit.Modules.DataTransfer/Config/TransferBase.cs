/*
 * Base for a transfer definition. Derived classes must supply the file naming, regex, object id
 * expression, folder and folder structure members, while this class stores the transport type and
 * the settings for each transport. The editor shows only the settings block that matches the
 * selected transport type.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Domain;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransfer;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    [DataContract]
    public abstract class TransferBase
    {
        /// <summary>
        /// These are abstract and carry no DataMember here, so their serialization and editor
        /// attributes come from each derived class.
        /// </summary>
        public abstract string PrefixFileNameSeparator { get; set; }
        public abstract string ImportRegexExpression { get; set; }
        public abstract string ExportObjectIdExpression { get; set; }
        public abstract Common.DataTransferFolderStructure FolderStructure { get; set; }
        public abstract string Folder { get; set; }

        [DataMember(Name = "TransportType", Order = 1)]
        [JsonConfEditor(IsRequired = true, Label = "Transport type",
            HelpText =
                "Transport type.\n" +
                "- FileShare - use for transferring data to and from local disk, local or network shared disks.\n" +
                "- Sftp - use for  transferring data to and from sftp servers.")]
        public Common.TransportType? TransportType { get; set; } = null;

        /// <summary>
        /// Both settings blocks are separate properties, so either can be null or filled regardless
        /// of TransportType; the ShowWhen rule only hides them in the editor.
        /// </summary>
        [DataMember(Name = "FileShareSettings", Order = 20)]
        [JsonConfEditor(Label = "File share settings", IsRequired = false, HelpText = "File share settings.", Hidden = true,
            ShowWhen = ".parent{ " +
            "._children{ .key == 'TransportType' && .value == 'FileShare' } " +
            "}")]
        public FileShareSettings FileShareSettings { get; set; } = null;

        [DataMember(Name = "SftpServerSettings", Order = 30)]
        [JsonConfEditor(Label = "SFTP settings", IsRequired = false, HelpText = "SFTP server settings.", Hidden = true,
            ShowWhen = ".parent{ " +
            "._children{ .key == 'TransportType' && .value == 'Sftp' } " +
            "}")]
        public SftpServerSettings SftpServerSettings { get; set; } = null;
    }
}
