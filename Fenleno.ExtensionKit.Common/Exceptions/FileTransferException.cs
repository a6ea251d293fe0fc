/*
 * A serializable exception type that only forwards its arguments to Exception; it can be created
 * empty, with a message, or with a message and the exception that caused it.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class FileTransferException : Exception
    {
        public FileTransferException() { }
        public FileTransferException(string message) : base(message) { }
        public FileTransferException(string message, Exception innerException) :
            base(message, innerException) { }

        /// <summary>
        /// Restores an instance from serialized data.
        /// </summary>
        protected FileTransferException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) :
            base(info, context) { }
    }
}
