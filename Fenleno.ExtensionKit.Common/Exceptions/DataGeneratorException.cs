/*
 * A serializable exception type adding no data to Exception; each constructor passes its message
 * and inner exception straight through, and the parameterless one keeps the default message.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class DataGeneratorException : Exception
    {
        public DataGeneratorException() { }

        public DataGeneratorException(string message) : base(message) { }

        public DataGeneratorException(string message, Exception innerException) :
            base(message, innerException) { }

        /// <summary>
        /// Called when deserializing, so the base Exception restores its saved state.
        /// </summary>
        protected DataGeneratorException(System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context) :
            base(info, context) { }
    }
}
