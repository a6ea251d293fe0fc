/*
 * Exception type for configuration backup failures, with the standard constructor set: none,
 * message, message with inner exception, and the protected serialization constructor that a
 * Serializable exception needs to be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.Exceptions
{
    [Serializable]
    public class ConfigurationBackupException : Exception
    {
        public ConfigurationBackupException()
        {
        }

        public ConfigurationBackupException(string message)
            : base(message)
        {
        }

        public ConfigurationBackupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ConfigurationBackupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
