/*
 * Exception type for failures while setting property values. It provides the usual constructors,
 * including the serialization constructor that goes with the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.Exceptions
{
    [Serializable]
    public class PropertySetterException : Exception
    {
        public PropertySetterException()
        {
        }

        public PropertySetterException(string message) 
            : base(message)
        {
        }

        public PropertySetterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor is used when a serialized instance is rebuilt, for example when the
        /// exception crosses an application domain boundary.
        /// </summary>
        protected PropertySetterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
