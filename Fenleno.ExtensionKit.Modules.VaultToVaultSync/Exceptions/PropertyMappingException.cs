/*
 * Defines a serializable exception for property mapping errors, with the usual empty, message, and
 * message-plus-inner constructors and the protected constructor the runtime uses when
 * deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Exceptions
{
    [Serializable]
    public class PropertyMappingException : Exception
    {
        public PropertyMappingException()
        {
            
        }

        public PropertyMappingException(string message) : base(message)
        {
            
        }

        public PropertyMappingException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
        protected PropertyMappingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
