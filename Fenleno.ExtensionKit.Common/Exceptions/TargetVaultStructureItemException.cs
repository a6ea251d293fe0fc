/*
 * A serializable exception type adding nothing to Exception; callers must give a message,
 * optionally with the inner exception that caused the failure.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class TargetVaultStructureItemException : Exception
    {
        public TargetVaultStructureItemException(string message) : base(message) { }
        public TargetVaultStructureItemException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Restores the exception from serialized data.
        /// </summary>
        protected TargetVaultStructureItemException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
