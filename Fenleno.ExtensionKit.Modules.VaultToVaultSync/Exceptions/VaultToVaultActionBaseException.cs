/*
 * Declares a serializable exception that derives directly from Exception and adds no members of
 * its own; its four constructors only forward to the base, and the protected one restores state
 * during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Exceptions
{
    /// <summary>
    /// A base exception class for vault to vault syncs.
    /// </summary>
    [Serializable]
    public class VaultToVaultActionBaseException : Exception
    {
        public VaultToVaultActionBaseException()
        {
            
        }

        public VaultToVaultActionBaseException(string message) : base(message)
        {
            
        }

        public VaultToVaultActionBaseException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
        protected VaultToVaultActionBaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
