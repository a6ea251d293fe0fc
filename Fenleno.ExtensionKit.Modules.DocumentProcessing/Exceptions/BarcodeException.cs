using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class BarcodeException : Exception
    {
        public BarcodeException() : base("Error adding barcode.")
        {
        }

        public BarcodeException(string message) : base(message)
        {
        }

        public BarcodeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BarcodeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
