using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Exceptions
{
    /// <summary>
    /// VaultToVaultSyncException
    /// </summary>
    [Serializable]
    public class VaultToVaultSyncException : Exception
    {
        /// <summary>
        /// Constructor for VaultToVaultSyncException
        /// </summary>
        public VaultToVaultSyncException() { }

        /// <summary>
        /// Constructor for VaultToVaultSyncException
        /// </summary>
        /// <param name="message">message</param>
        public VaultToVaultSyncException(string message) : base(message) { }

        /// <summary>
        /// Constructor for VaultToVaultSyncException
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="innerException">innerException</param>
        public VaultToVaultSyncException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Constructor for VaultToVaultSyncException
        /// </summary>
        /// <param name="info">info</param>
        /// <param name="context">context</param>
        protected VaultToVaultSyncException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
