/*
 * Defines a serializable exception for numeric function parameters. Each of its four constructors
 * passes its arguments unchanged to Exception, and the class adds no fields.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters.Exceptions
{
    [Serializable]
    public class NumericFunctionParameterException : Exception
    {
        public NumericFunctionParameterException()
        {
        }

        public NumericFunctionParameterException(string message) : base(message)
        {
        }

        public NumericFunctionParameterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. It is protected, so only the serialization runtime and
        /// subclasses reach it.
        /// </summary>
        protected NumericFunctionParameterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
