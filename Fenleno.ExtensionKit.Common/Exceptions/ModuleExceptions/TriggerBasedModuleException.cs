using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions
{
    /// <summary>
    /// Represents an error caused by Trigger-based Module
    /// </summary>
    [Serializable]
    public class TriggerBasedModuleException : Exception
    {
        /// <summary>
        /// Initializes a <see cref="TriggerBasedModuleException"/>
        /// </summary>
        public TriggerBasedModuleException() : base()
        {
        }

        /// <summary>
        /// Initializes a <see cref="TriggerBasedModuleException"/> with a given message.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public TriggerBasedModuleException(string message)
         : base(message)
        {
        }

        /// <summary>
        /// Initializes a <see cref="TriggerBasedModuleException"/> with a given message
        /// and reference to the inner exception that is the cause of this exception
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="innerException">The exception that is the cause of the current exception</param>
        public TriggerBasedModuleException(string message, Exception innerException)
         : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a <see cref="TriggerBasedModuleException"/> with serialized data
        /// </summary>
        /// <param name="info">The serialization info</param>
        /// <param name="context">The context</param>
        protected TriggerBasedModuleException(SerializationInfo info, StreamingContext context)
         : base(info, context)
        {
        }
    }
}
