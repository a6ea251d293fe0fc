/*
 * A serializable exception type with no fields of its own, offering empty, message-only and
 * message-plus-inner-exception constructors that all defer to Exception.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class FileHelpersException : Exception
    {
        public FileHelpersException() { }

        public FileHelpersException(string message) : base(message) { }

        public FileHelpersException(string message, Exception innerException) :
            base(message, innerException) { }

        /// <summary>
        /// Needed for deserialization, which the [Serializable] attribute allows.
        /// </summary>
        protected FileHelpersException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) :
            base(info, context) { }
    }
}
