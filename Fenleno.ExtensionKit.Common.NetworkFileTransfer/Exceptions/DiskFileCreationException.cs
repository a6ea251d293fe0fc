/*
 * Reports a failure to create an empty file on disk, handing the path and the caught exception to
 * the shared file transfer base exception.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer.Exceptions
{
    [Serializable]
    public class DiskFileCreationException : FileTransferBaseException
    {
        public DiskFileCreationException(string filePath, Exception innerException) :
            base($"Error creating empty file '{filePath}' on disk.", filePath, innerException)
        { }

        /// <summary>
        /// Rebuilds the exception from serialized data, matching the Serializable attribute.
        /// </summary>
        protected DiskFileCreationException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
