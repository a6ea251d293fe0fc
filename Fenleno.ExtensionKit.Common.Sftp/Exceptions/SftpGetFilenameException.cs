using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.Sftp.Exceptions
{
    /// <summary>
    /// Represents errors that occur while getting the filename of a file from an SFTP server.
    /// </summary>
    [Serializable]
    public class SftpGetFilenameException : FileTransferBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SftpGetFilenameException"/> class.
        /// </summary>
        /// <param name="filePath">The path of the file on the SFTP server whose filename could not be obtained.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or an empty reference if no inner exception is specified.</param>
        public SftpGetFilenameException(string filePath, Exception innerException)
            : base(string.Concat("Error getting filename of file '", filePath, "' from SFTP server."), filePath, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpGetFilenameException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected SftpGetFilenameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
