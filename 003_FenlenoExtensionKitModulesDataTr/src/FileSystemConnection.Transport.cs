using Fenleno.ExtensionKit.Common.NetworkFileTransfer;
using Fenleno.ExtensionKit.Common.Sftp;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer
{
    /// <summary>
    /// The constructor the importers and exporters call (<c>new FileSystemConnection(folder, settings)</c>),
    /// which FileSystemConnection.cs lacks: it opens the transport the settings name and hands file,
    /// directory and path work on to the file transfer libraries (SFTP: part 023; file share or local
    /// folder: part 022).
    /// </summary>
    public partial class FileSystemConnection
    {
        public FileSystemConnection(string folder, FileTransportSettings settings)
        {
            switch (settings?.TransportType)
            {
                case TransportType.Sftp:
                    var sftp = settings.SftpServerSettings ?? throw new DataTransferException("Sftp connection not configured.");
                    var sftpConnection = new SftpConnection(sftp.Host, sftp.Port, sftp.Username, sftp.Password);
                    Host = sftp.Host;
                    _fileOperations = new Fenleno.ExtensionKit.Common.Sftp.FileOperations(sftpConnection);
                    _directoryOperations = new Fenleno.ExtensionKit.Common.Sftp.DirectoryOperations(sftpConnection);
                    _pathOperations = new Fenleno.ExtensionKit.Common.Sftp.PathOperations(sftpConnection);
                    break;
                case TransportType.FileShare:
                    var share = settings.FileShareSettings;
                    var shareConnection = string.IsNullOrEmpty(share?.Username)
                        ? new FileShareConnection(folder)
                        : new FileShareConnection(folder, share.Domain, share.Username, share.Password);
                    Host = System.Environment.MachineName;
                    _fileOperations = new Fenleno.ExtensionKit.Common.NetworkFileTransfer.FileOperations(shareConnection);
                    _directoryOperations = new Fenleno.ExtensionKit.Common.NetworkFileTransfer.DirectoryOperations(shareConnection);
                    _pathOperations = new Fenleno.ExtensionKit.Common.NetworkFileTransfer.PathOperations(shareConnection);
                    break;
                default:
                    throw new DataTransferException("File transport not configured.");
            }
        }
    }
}
