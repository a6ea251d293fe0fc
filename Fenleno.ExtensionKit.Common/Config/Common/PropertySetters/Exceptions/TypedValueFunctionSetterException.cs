/*
 * Defines a serializable exception for typed value function setters. Each of its four constructors
 * passes its arguments unchanged to Exception, and the class adds no state.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.Exceptions
{
    [Serializable]
    public class TypedValueFunctionSetterException : Exception
    {
        public TypedValueFunctionSetterException()
        {
        }

        public TypedValueFunctionSetterException(string message) : base(message)
        {
        }

        public TypedValueFunctionSetterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. It restores only the base Exception state.
        /// </summary>
        protected TypedValueFunctionSetterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
