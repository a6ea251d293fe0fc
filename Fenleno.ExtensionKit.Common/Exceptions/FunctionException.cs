/*
 * A serializable exception type, thrown by the lookup functions when asked to process an
 * unsupported property data type; it carries only message and inner exception.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class FunctionException : Exception
    {
        public FunctionException() { }
        public FunctionException(string message) : base(message) { }
        public FunctionException(string message, Exception innerException) :
            base(message, innerException) { }

        /// <summary>
        /// Used by serialization to rebuild the exception.
        /// </summary>
        protected FunctionException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) :
            base(info, context) { }
    }
}
