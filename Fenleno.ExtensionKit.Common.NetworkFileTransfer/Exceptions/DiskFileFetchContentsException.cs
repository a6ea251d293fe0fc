/*
 * Reports a failure to read a file's contents from disk, wrapping the original exception together
 * with the file path.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer.Exceptions
{
    [Serializable]
    public class DiskFileFetchContentsException : FileTransferBaseException
    {
        /// <summary>
        /// The path is interpolated into the message text and also passed separately to the base
        /// constructor.
        /// </summary>
        public DiskFileFetchContentsException(string filePath, Exception innerException) :
            base($"Error getting contents of file '{filePath}' from disk.", filePath, innerException)
        { }

        protected DiskFileFetchContentsException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
