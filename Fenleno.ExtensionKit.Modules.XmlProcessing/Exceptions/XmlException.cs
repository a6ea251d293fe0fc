/*
 * Module-specific exception with the standard constructor set, including the serialization
 * constructor used when a Serializable exception is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Exceptions
{
    [Serializable]
    public class XmlException : Exception
    {
        public XmlException() : base() { }

        public XmlException(string message) : base(message) { }

        public XmlException(string message, Exception innerException) : base(message, innerException) { }

        protected XmlException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
