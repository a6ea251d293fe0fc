/*
 * Exception type with no state of its own; each constructor forwards its arguments to the matching
 * Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.ModuleExceptions
{
    [Serializable]
    public class TriggerBasedModuleException : Exception
    {
        public TriggerBasedModuleException()
        {
        }

        public TriggerBasedModuleException(string message) : base(message)
        {
        }

        public TriggerBasedModuleException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that rebuilds the base Exception state from the stored
        /// serialization data.
        /// </summary>
        protected TriggerBasedModuleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
