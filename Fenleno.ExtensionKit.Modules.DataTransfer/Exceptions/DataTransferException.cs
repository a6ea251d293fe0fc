/*
 * Declares four exception types for the module: a general data transfer error plus export, import
 * and mapping errors. Each derives directly from Exception rather than from one another, so
 * catching DataTransferException does not catch the other three. All follow the standard pattern
 * of parameterless, message, message-plus-inner and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions
{
    [Serializable]
    public class DataTransferException : Exception
    {
        public DataTransferException()
        {
        }

        public DataTransferException(string message)
            : base(message)
        {
        }

        public DataTransferException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor used when a [Serializable] exception is rebuilt from
        /// SerializationInfo; it restores only the base Exception state, since the class adds no
        /// fields.
        /// </summary>
        protected DataTransferException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// ObjectExporter raises this for missing export settings, an uninitialized connection, or a
    /// blank metadata folder or file name. Its Try wrappers and byte-array Save catch it, log it
    /// and turn it into a false or null result.
    /// </summary>
    [Serializable]
    public class ExportException : Exception
    {
        public ExportException()
        {
        }

        public ExportException(string message)
            : base(message)
        {
        }

        public ExportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ExportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ImportException : Exception
    {
        public ImportException()
        {
        }

        public ImportException(string message)
            : base(message)
        {
        }

        public ImportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ImportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class MappingException : Exception
    {
        public MappingException()
        {
        }

        public MappingException(string message)
            : base(message)
        {
        }

        public MappingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MappingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
