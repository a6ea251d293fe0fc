/*
 * A serializable exception type with no data of its own; it needs a message, with or without an
 * inner exception, since there is no parameterless constructor.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class ConfigurationBackupException : Exception
    {
        public ConfigurationBackupException(string message) : base(message) { }
        public ConfigurationBackupException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception from serialized data saved by the base Exception.
        /// </summary>
        protected ConfigurationBackupException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
