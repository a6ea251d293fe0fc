/*
 * A serializable exception type carrying only a message and an optional inner exception; a message
 * is always required.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class KeyValuePairException : Exception
    {
        public KeyValuePairException(string message) : base(message) { }
        public KeyValuePairException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Lets deserialization recreate the exception from its saved state.
        /// </summary>
        protected KeyValuePairException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
