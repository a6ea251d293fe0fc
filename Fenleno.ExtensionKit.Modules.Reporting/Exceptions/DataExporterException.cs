/*
 * Exception for data export failures, offering the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Exceptions
{
    [Serializable]
    public class DataExporterException : Exception

    {
        public DataExporterException()
        {

        }

        public DataExporterException(string message) : base(message)
        {

        }

        public DataExporterException(string message, Exception innerException) : base(message, innerException)
        {

        }

        /// <summary>
        /// Used during serialization-based deserialization to restore the message and inner
        /// exception from SerializationInfo; derived types can chain to it.
        /// </summary>
        protected DataExporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
