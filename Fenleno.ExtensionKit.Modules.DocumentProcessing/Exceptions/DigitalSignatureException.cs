using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class DigitalSignatureException : Exception
    {
        public DigitalSignatureException() : base("Error adding digital signature.")
        {
        }

        public DigitalSignatureException(string message) : base(message)
        {
        }

        public DigitalSignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DigitalSignatureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
