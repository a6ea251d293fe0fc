/*
 * Signals that checking whether a file exists on disk threw, rather than simply reporting that the
 * file is absent.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.FileTransferBase.Exceptions;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer.Exceptions
{
    [Serializable]
    public class DiskFileExistenceCheckException : FileTransferBaseException
    {
        /// <summary>
        /// The innerException keeps the original error so callers can see why the check failed.
        /// </summary>
        public DiskFileExistenceCheckException(string filePath, Exception innerException) :
            base($"Error checking if file '{filePath}' exists on disk.", filePath, innerException)
        { }

        protected DiskFileExistenceCheckException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
