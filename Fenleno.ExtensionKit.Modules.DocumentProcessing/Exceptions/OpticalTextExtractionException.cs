using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class OpticalTextExtractionException : Exception
    {
        public OpticalTextExtractionException() : base("Error extracting text.")
        {
        }

        public OpticalTextExtractionException(string message) : base(message)
        {
        }

        public OpticalTextExtractionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected OpticalTextExtractionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
