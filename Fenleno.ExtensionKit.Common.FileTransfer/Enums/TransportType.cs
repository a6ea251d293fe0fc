namespace Fenleno.ExtensionKit.Common.FileTransfer.Enums
{
    /// <summary>
    /// Transport types supported by the file transfer API.
    /// </summary>
    public enum TransportType
    {
        /// <summary>
        /// Use SSH File Transfer Protocol (SFTP) to transfer files.
        /// </summary>
        Sftp = 0,
    }
}
