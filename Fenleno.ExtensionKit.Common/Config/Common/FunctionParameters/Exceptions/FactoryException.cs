/*
 * Defines a serializable exception for factory failures. Its constructors only forward to
 * Exception, so message and inner exception are all it carries.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters.Exceptions
{
    [Serializable]
    public class FactoryException : Exception
    {
        public FactoryException()
        {
        }

        public FactoryException(string message) : base(message)
        {
        }

        public FactoryException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor. It restores only the base Exception state.
        /// </summary>
        protected FactoryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
