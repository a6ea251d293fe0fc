using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.Sftp.Exceptions
{
    /// <summary>
    /// Represents errors that occur while creating a file on an SFTP server.
    /// </summary>
    [Serializable]
    public class SftpFileCreationException : FileTransferBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SftpFileCreationException"/> class.
        /// </summary>
        /// <param name="filePath">The path of the file on the SFTP server that was not created.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or an empty reference if no inner exception is specified.</param>
        public SftpFileCreationException(string filePath, Exception innerException)
            : base(string.Concat("Error creating file '", filePath, "' on SFTP server."), filePath, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpFileCreationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected SftpFileCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
