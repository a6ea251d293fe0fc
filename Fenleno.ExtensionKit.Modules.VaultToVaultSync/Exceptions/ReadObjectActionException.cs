/*
 * Defines a serializable exception for the read-object action; it derives straight from Exception,
 * and its empty, message, message-with-cause and serialization constructors each just forward to
 * the base.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Exceptions
{
    [Serializable]
    public class ReadObjectActionException : Exception
    {
        public ReadObjectActionException()
        {
        }

        public ReadObjectActionException(string message) : base(message)
        {
        }

        public ReadObjectActionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ReadObjectActionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
