using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class DecryptException : Exception
    {
        public DecryptException() : base("Error decrypting file.")
        {
        }

        public DecryptException(string message) : base(message)
        {
        }

        public DecryptException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DecryptException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
