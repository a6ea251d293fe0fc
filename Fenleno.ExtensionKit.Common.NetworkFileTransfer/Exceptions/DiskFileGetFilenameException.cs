/*
 * Reports a failure to get a file's name from its disk path, keeping the path and the original
 * error.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer.Exceptions
{
    [Serializable]
    public class DiskFileGetFilenameException : FileTransferBaseException
    {
        public DiskFileGetFilenameException(string filePath, Exception innerException) :
            base($"Error getting filename of file '{filePath}' from disk.", filePath, innerException)
        { }

        /// <summary>
        /// Lets the exception be restored from serialized state through the base deserialization
        /// constructor.
        /// </summary>
        protected DiskFileGetFilenameException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
