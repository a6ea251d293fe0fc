using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Utils.Exceptions
{
    /// <summary>
    /// Represents the exception that is thrown when there is an issue with queues.
    /// </summary>
    [Serializable]
    public class TaskQueueException : Exception
    {
        /// <summary>
        /// Thrown by TaskQueueManager to carry a message to the caller once queue clearing has run.
        /// </summary>
        public TaskQueueException() { }

        public TaskQueueException(string message) : base(message) { }

        /// <summary>
        /// Serialization constructor kept so the exception can cross serialization boundaries
        /// together with the Serializable attribute.
        /// </summary>
        protected TaskQueueException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
