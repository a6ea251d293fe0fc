/*
 * A serializable exception type with no fields of its own; its empty, message and
 * message-with-cause constructors hand everything to the base Exception without change.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class TriggerBasedRulesExtensionsException : Exception
    {
        public TriggerBasedRulesExtensionsException() { }

        public TriggerBasedRulesExtensionsException(string message) : base(message) { }

        public TriggerBasedRulesExtensionsException(string message, Exception innerException) :
            base(message, innerException) { }

        /// <summary>
        /// Called by serialization to rebuild an instance, passing the saved info and context to
        /// Exception.
        /// </summary>
        protected TriggerBasedRulesExtensionsException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) :
            base(info, context) { }
    }
}
