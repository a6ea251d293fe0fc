using Fenleno.ExtensionKit.Common.LocalFileTransfer;
using Fenleno.ExtensionKit.Common.NetworkFileTransfer;
using Fenleno.ExtensionKit.Common.Sftp;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer
{
    /// <summary>
    /// The constructor the importers and exporters call (<c>new FileSystemConnection(folder, settings)</c>),
    /// which FileSystemConnection.cs lacks: it opens the transport the settings name and hands file,
    /// directory and path work on to the file transfer libraries (SFTP: Fenleno.ExtensionKit.Common.Sftp; network share
    /// (\\server\share): Fenleno.ExtensionKit.Common.NetworkFileTransfer; local folder: Fenleno.ExtensionKit.Common.LocalFileTransfer).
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
                case TransportType.FileShare when !(folder ?? "").StartsWith(@"\\") && !(folder ?? "").StartsWith("//"):
                    // A local disk folder (no UNC server to open a session with): Fenleno.ExtensionKit.Common.LocalFileTransfer, under the configured
                    // account when one is given, else the service's own.
                    var local = settings.FileShareSettings;
                    var localConnection = string.IsNullOrEmpty(local?.Username)
                        ? new LocalFileSystemConnection()
                        : new LocalFileSystemConnection(local.Domain, local.Username, local.Password);
                    Host = System.Environment.MachineName;
                    _fileOperations = new Fenleno.ExtensionKit.Common.LocalFileTransfer.FileOperations(localConnection);
                    _directoryOperations = new Fenleno.ExtensionKit.Common.LocalFileTransfer.DirectoryOperations(localConnection);
                    _pathOperations = new Fenleno.ExtensionKit.Common.LocalFileTransfer.PathOperations(localConnection);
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
