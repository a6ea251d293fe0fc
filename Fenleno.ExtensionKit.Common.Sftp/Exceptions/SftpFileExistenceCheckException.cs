using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.Sftp.Exceptions
{
    /// <summary>
    /// Represents errors that occur when checking the existence of a file on an SFTP server.
    /// </summary>
    [Serializable]
    public class SftpFileExistenceCheckException : FileTransferBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SftpFileExistenceCheckException"/> class.
        /// </summary>
        /// <param name="filePath">The path of the file on the SFTP server whose existence could not be checked.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or an empty reference if no inner exception is specified.</param>
        public SftpFileExistenceCheckException(string filePath, Exception innerException)
            : base(string.Concat("Error checking if file '", filePath, "' exists on SFTP server."), filePath, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpFileExistenceCheckException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected SftpFileExistenceCheckException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
