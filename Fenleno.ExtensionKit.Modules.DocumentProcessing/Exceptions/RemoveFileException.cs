using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class RemoveFileException : Exception
    {
        public RemoveFileException() : base("Error removing file.")
        {
        }

        public RemoveFileException(string message) : base(message)
        {
        }

        public RemoveFileException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RemoveFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
