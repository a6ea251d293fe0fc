/*
 * Exception type for failures with simple body parameters. It offers the standard constructors,
 * including the serialization constructor that a [Serializable] exception needs so it can be
 * rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Exceptions
{
    [Serializable]
    public class HttpBodySimpleParameterException : Exception
    {
        public HttpBodySimpleParameterException()
        {
        }

        public HttpBodySimpleParameterException(string message) : base(message)
        {
        }

        public HttpBodySimpleParameterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HttpBodySimpleParameterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
