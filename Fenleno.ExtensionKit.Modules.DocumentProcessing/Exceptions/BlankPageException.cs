using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class BlankPageException : Exception
    {
        public BlankPageException() : base("Error adding blank page.")
        {
        }

        public BlankPageException(string message) : base(message)
        {
        }

        public BlankPageException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BlankPageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
