using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class WatermarkException : Exception
    {
        public WatermarkException() : base("Error adding watermark.")
        {
        }

        public WatermarkException(string message) : base(message)
        {
        }

        public WatermarkException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WatermarkException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
