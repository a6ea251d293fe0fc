using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    /// <summary>
    /// Represents an error caused by Operator Extension
    /// </summary>
    [Serializable]
    public class OperatorException : Exception
    {
        /// <summary>
        /// Initializes a <see cref="OperatorException"/>
        /// </summary>
        public OperatorException() : base()
        {
        }

        /// <summary>
        /// Initializes a <see cref="OperatorException"/> with a given message.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public OperatorException(string message)
         : base(message)
        {
        }

        /// <summary>
        /// Initializes a <see cref="OperatorException"/> with a given message
        /// and reference to the inner exception that is the cause of this exception
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="innerException">The exception that is the cause of the current exception</param>
        public OperatorException(string message, Exception innerException)
         : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a <see cref="OperatorException"/> with serialized data
        /// </summary>
        /// <param name="info">The serialization info</param>
        /// <param name="context">The context</param>
        protected OperatorException(SerializationInfo info, StreamingContext context)
         : base(info, context)
        {
        }
    }
}
