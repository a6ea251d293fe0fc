using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class EncryptException : Exception
    {
        public EncryptException() : base("Error encrypting file.")
        {
        }

        public EncryptException(string message) : base(message)
        {
        }

        public EncryptException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected EncryptException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
