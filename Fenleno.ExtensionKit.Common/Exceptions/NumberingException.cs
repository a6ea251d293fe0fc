using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    /// <summary>
    /// Represents exceptions that are thrown during numbering operations in the Numbering class.
    /// </summary>
    [Serializable]
    public class NumberingException : Exception
    {
        /// <summary>
        /// Gets the name of the class where the exception occurred.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberingException"/> class with a specified error message and optional innerException.
        /// </summary>
        /// <param name="className">The name of the class where the exception occurred.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public NumberingException(string className, string message, Exception innerException = null)
            : base(message, innerException)
        {
            // Only this constructor sets ClassName; the others leave it null.
            ClassName = className;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberingException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public NumberingException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberingException"/> class with a specified error message and inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public NumberingException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberingException"/> class with serialized data.
        /// </summary>
        protected NumberingException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Returns a string representation of the exception, including the class name.
        /// </summary>
        /// <returns>A string representation of the exception.</returns>
        public override string ToString()
        {
            // When ClassName is null, string concatenation treats it as empty, so the output ends
            // with "Class: " and no name.
            return base.ToString() + ", Class: " + ClassName;
        }
    }
}
