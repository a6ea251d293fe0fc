/*
 * Custom exception with the standard four constructors. Each one only passes its arguments to
 * Exception. The protected serialization constructor, together with [Serializable], lets instances
 * be serialized and restored.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions
{
    [Serializable()]
    public class FileBasedModuleException : Exception
    {
        public FileBasedModuleException()
            : base()
        { }

        public FileBasedModuleException(string message)
        : base(message)
        { }

        public FileBasedModuleException(string message, Exception innerException) : base(message, innerException)
        { }

        protected FileBasedModuleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
