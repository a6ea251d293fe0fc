/*
 * Exception for archive configuration errors that carries only a message; the protected
 * constructor lets it be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Archiving.Exceptions
{
    [Serializable]
    public class InvalidArchiveConfigurationException : Exception
    {
        public InvalidArchiveConfigurationException(string message)
            : base(message) { }

        protected InvalidArchiveConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
