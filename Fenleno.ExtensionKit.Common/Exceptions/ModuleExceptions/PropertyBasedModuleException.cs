/*
 * A serializable exception type with no extra data, whose constructors accept nothing, a message,
 * or a message with the exception that caused it, all forwarded to Exception.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions
{
    [Serializable]
    public class PropertyBasedModuleException : Exception
    {
        public PropertyBasedModuleException() { }
        public PropertyBasedModuleException(string message) : base(message) { }
        public PropertyBasedModuleException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception during deserialization.
        /// </summary>
        protected PropertyBasedModuleException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
