/*
 * An exception for HTTP failures with the usual constructors, including the protected
 * serialization constructor that a Serializable exception needs for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions
{
    [Serializable]
    public class HttpException : Exception
    {
        public HttpException()
        { }

        public HttpException(string message)
            : base(message)
        { }

        public HttpException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected HttpException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
