/*
 * Defines a serializable exception for file representation failures, with the three standard
 * Exception constructors and the serialization constructor, and no members of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Selector.Exceptions
{
    /// <summary>
    /// Represents exceptions that occur when file representation fails or is invalid.
    /// </summary>
    [Serializable]
    public class FileRepresentationException : Exception
    {
        public FileRepresentationException() { }
        public FileRepresentationException(string message) : base(message) { }
        public FileRepresentationException(string message, Exception inner)
            : base(message, inner) { }

        /// <summary>
        /// Rebuilds the exception from serialized data; the Serializable attribute depends on this
        /// constructor when the exception is deserialized.
        /// </summary>
        protected FileRepresentationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
