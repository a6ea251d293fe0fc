/*
 * A serializable exception type that stores nothing beyond what Exception keeps, with constructors
 * for no arguments, a message, or a message and inner exception.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class TriggersFactoryException : Exception
    {
        public TriggersFactoryException() { }
        public TriggersFactoryException(string message) : base(message) { }
        public TriggersFactoryException(string message, Exception innerException) :
            base(message, innerException) { }

        /// <summary>
        /// Needed to recreate the exception when deserializing.
        /// </summary>
        protected TriggersFactoryException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) :
            base(info, context) { }
    }
}
