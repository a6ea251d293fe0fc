using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    /// <summary>
    /// Represents exceptions that are thrown during calendar operations in the Calendar class.
    /// </summary>
    [Serializable]
    public class CalendarException : Exception
    {
        /// <summary>
        /// Gets the name of the class where the exception occurred.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarException"/> class with a specified error message and optional innerException.
        /// </summary>
        /// <param name="className">The name of the class where the exception occurred.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public CalendarException(string className, string message, Exception innerException = null)
            : base(message, innerException)
        {
            // Only this constructor sets ClassName; the others leave it null.
            ClassName = className;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CalendarException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarException"/> class with a specified error message and inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public CalendarException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarException"/> class with serialized data.
        /// </summary>
        protected CalendarException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
