/*
 * Defines a serializable exception for date function parameters. Each of its four constructors
 * passes its arguments unchanged to Exception, and the class adds no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters.Exceptions
{
    [Serializable]
    public class DateFunctionParameterException : Exception
    {
        public DateFunctionParameterException()
        {
        }

        public DateFunctionParameterException(string message) : base(message)
        {
        }

        public DateFunctionParameterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. It is protected, so only the serialization runtime and
        /// subclasses reach it.
        /// </summary>
        protected DateFunctionParameterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
