using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class MergeException : Exception
    {
        public MergeException() : base("Error merging documents.")
        {
        }

        public MergeException(string message) : base(message)
        {
        }

        public MergeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MergeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
