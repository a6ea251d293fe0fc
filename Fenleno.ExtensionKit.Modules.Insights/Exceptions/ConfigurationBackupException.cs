using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Insights.Exceptions
{
    /// <summary>
    /// ConfigurationBackupException.
    /// </summary>
    /// <remarks>Note: See https://msdn.microsoft.com/library/ms229064.aspx .</remarks>
    [Serializable]
    public class ConfigurationBackupException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConfigurationBackupException" />.
        /// </summary>
        public ConfigurationBackupException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ConfigurationBackupException" />.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public ConfigurationBackupException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ConfigurationBackupException" />.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">An inner exception.</param>
        public ConfigurationBackupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ConfigurationBackupException" />.
        /// </summary>
        /// <param name="info">Serialization Info.</param>
        /// <param name="context">Streaming Context.</param>
        protected ConfigurationBackupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
