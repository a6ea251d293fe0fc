using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.Sftp.Exceptions
{
    /// <summary>
    /// Represents errors that occur while fetching the text contents of a file from an SFTP server.
    /// </summary>
    [Serializable]
    public class SftpFileFetchContentsException : FileTransferBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SftpFileFetchContentsException"/> class.
        /// </summary>
        /// <param name="filePath">The path of the file on the SFTP server whose contents could not be fetched.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or an empty reference if no inner exception is specified.</param>
        public SftpFileFetchContentsException(string filePath, Exception innerException)
            : base(
                string.Concat("Error fetching text contents of file '", filePath, "' from SFTP server."),
                filePath,
                innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpFileFetchContentsException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected SftpFileFetchContentsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
