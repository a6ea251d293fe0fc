using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions
{
    /// <summary>
    /// Raised by the document processing step named in the type, with a message and, where there is
    /// one, the cause.
    /// </summary>
    [Serializable]
    public class UndoMergeException : Exception
    {
        public UndoMergeException() : base("Error undoing merge.")
        {
        }

        public UndoMergeException(string message) : base(message)
        {
        }

        public UndoMergeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected UndoMergeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
