/*
 * Represents a failure specific to property calculations and provides the usual exception
 * constructors: empty, with a message, and with a message plus an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Exceptions
{
    [Serializable]
    public class PropertyCalculationsException : Exception
    {
        public PropertyCalculationsException()
        {
        }

        public PropertyCalculationsException(string message)
            : base(message)
        {
        }

        public PropertyCalculationsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor lets serialization rebuild the exception, which is why the type is
        /// marked Serializable.
        /// </summary>
        protected PropertyCalculationsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
