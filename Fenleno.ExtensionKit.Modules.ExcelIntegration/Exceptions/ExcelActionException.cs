/*
 * Defines the exception type for failed Excel actions, with the standard constructors that forward
 * to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Exceptions
{
    [Serializable]
    public class ExcelActionException : Exception
    {
        public ExcelActionException() { }

        public ExcelActionException(string message) : base(message) { }

        public ExcelActionException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// This lets serialization rebuild the exception from stored SerializationInfo, matching
        /// the Serializable attribute.
        /// </summary>
        protected ExcelActionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
