using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    /// <summary>
    /// Represents exceptions that are thrown during file operations.
    /// </summary>
    [Serializable]
    public class HelpersException : Exception
    {
        /// <summary>
        /// Gets the name of the class where the exception occurred.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpersException"/> class with a specified error message and optional innerException.
        /// </summary>
        /// <param name="className">The name of the class where the exception occurred.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public HelpersException(string className, string message, Exception innerException = null)
            : base(message, innerException)
        {
            // Only this constructor sets ClassName; the others leave it null.
            ClassName = className;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpersException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public HelpersException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpersException"/> class with a specified error message and inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public HelpersException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpersException"/> class with serialized data.
        /// </summary>
        protected HelpersException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Returns a string representation of the exception, including the class name.
        /// </summary>
        /// <returns>A string representation of the exception.</returns>
        public override string ToString()
        {
            // ClassName is not serialized, so after deserialization it is null and ToString ends
            // with "Class: " and nothing after it.
            return base.ToString() + ", Class: " + ClassName;
        }
    }
}
