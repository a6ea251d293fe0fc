/*
 * Reports a failure to delete a file from disk, with the path embedded in the message and also
 * passed separately to the base.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer.Exceptions
{
    [Serializable]
    public class DiskFileDeletionException : FileTransferBaseException
    {
        public DiskFileDeletionException(string filePath, Exception innerException) :
            base($"Error deleting file '{filePath}' from disk.", filePath, innerException)
        { }

        /// <summary>
        /// Serialization constructor, used when the exception is deserialized.
        /// </summary>
        protected DiskFileDeletionException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
