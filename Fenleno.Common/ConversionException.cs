using System;
namespace Fenleno.Common
{
    /// <summary>
    /// Represents a data conversion error.
    /// </summary>
    public class ConversionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConversionException"/> class.
        /// </summary>
        public ConversionException()
            : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConversionException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ConversionException(string message)
            : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConversionException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ConversionException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
