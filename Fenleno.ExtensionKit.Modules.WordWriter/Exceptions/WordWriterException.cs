/*
 * Exception type for Word writer errors that passes each of its four constructors, the
 * serialization one included, straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Exceptions
{
    [Serializable]
    public class WordWriterException : Exception
    {
        public WordWriterException()
        {
        }

        public WordWriterException(string message)
            : base(message)
        {
        }

        public WordWriterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected WordWriterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
