/*
 * Defines an exception type with the four usual constructors, for no arguments, a message, a
 * message with an inner exception, and serialization data, and each passes its arguments to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions.Exceptions
{
    [Serializable]
    public class TargetVaultStatusFieldConditionException : Exception
    {
        public TargetVaultStatusFieldConditionException()
        {
        }

        public TargetVaultStatusFieldConditionException(string message) : base(message)
        {
        }

        public TargetVaultStatusFieldConditionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected TargetVaultStatusFieldConditionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
