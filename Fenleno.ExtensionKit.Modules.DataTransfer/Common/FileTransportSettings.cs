/*
 * Holds the transport settings shared by file transfers, built from a transfer configuration. The
 * constructor builds only the SFTP or file share settings that match the transport type, then
 * copies the naming expressions. GetTransferItemId turns an object into the identifier used to
 * name its files and folders, by expanding the export expression against that object.
 */
using System;
using Fenleno.VAF.Helpers.Core;
using Config=Fenleno.ExtensionKit.Modules.DataTransfer.Config;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public abstract class FileTransportSettings
    {
        public TransportType TransportType { get; set; }

        public SftpServerSettings SftpServerSettings { get; set; }

        public FileShareSettings FileShareSettings { get; set; }

        public string ExportObjectIdExpression { get; set; }

        public string ImportRegexExpression { get; set; }

        public string PrefixFileNameSeparator { get; set; }

        public FileTransportSettings()
        {
            
        }

        public FileTransportSettings(DataTransfer.Config.TransferBase config)
        {
            if (config == null) throw new ArgumentNullException("config", "File transport not configured.");

            // A missing transport type is reported the same way as a missing configuration. Only
            // the settings object for the chosen type is built, so the other one stays null.
            TransportType = config.TransportType ?? throw new ArgumentNullException("config", "File transport not configured.");
            switch(TransportType)
            {
                case TransportType.Sftp:
                    SftpServerSettings = new SftpServerSettings(config.SftpServerSettings);
                    break;
                case TransportType.FileShare:
                    // A missing file share section falls back to a default-constructed one, so its
                    // absence is not an error at this point.
                    FileShareSettings = new FileShareSettings(config.FileShareSettings ?? new DataTransfer.Config.FileShareSettings());
				    break;
                default:
                    throw new Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions.DataTransferException("Invalid transport type.");
            }
            ImportRegexExpression = config.ImportRegexExpression;
            ExportObjectIdExpression = config.ExportObjectIdExpression;
            PrefixFileNameSeparator = config.PrefixFileNameSeparator;
        }

        public string GetTransferItemId(MFiles.VAF.Common.ObjVerEx obj)
        {
            // A null object gives a null identifier, which the file and folder helpers in
            // ObjectTransferSettings reject with an exception.
            if (obj == null) return null;
            return obj.ExpandPlaceholderText(ExportObjectIdExpression, true);
        }
    }
}
