using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Exceptions
{
    /// <summary>
    /// An exception that was encountered when attempting to execute App Rule Actions.
    /// </summary>
    [Serializable]
    public class WordActionException : Exception
    {
        /// <summary>
        /// Creates a new <see cref="WordActionException"/> instance.
        /// </summary>
        public WordActionException() : base()
        {
        }

        /// <summary>
        /// Creates a new <see cref="WordActionException"/> instance.
        /// </summary>
        /// <param name="message">The message to give the exception.</param>
        public WordActionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new <see cref="WordActionException"/> instance.
        /// </summary>
        /// <param name="message">The message to give the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public WordActionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new <see cref="WordActionException"/> instance by deserializing a stream.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The context info.</param>
        protected WordActionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
