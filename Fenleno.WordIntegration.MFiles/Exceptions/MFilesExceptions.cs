/*
 * Defines two serializable exception types for property failures. One reports a property that
 * cannot be recognized, and the other reports a property that could not be created with a given
 * value. Each builds its message from the MFIdentifier, and the value where there is one, with
 * string.Format. Each also has an overload that wraps an inner exception and a protected
 * constructor for serialization.
 */
namespace Fenleno.WordIntegration.MFiles.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using global::MFiles.VAF.Configuration;

    [Serializable]
    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException()
        {
        }

        public PropertyNotFoundException(MFIdentifier property)
            : base(string.Format("Unrecognized property: {0}", property))
        {
        }

        public PropertyNotFoundException(MFIdentifier property, Exception innerException)
            : base(string.Format("Unrecognized property: {0}", property), innerException)
        {
        }

        protected PropertyNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class PropertyCreationException : Exception
    {
        public PropertyCreationException()
        {
        }

        /// <summary>
        /// The value is formatted through string.Format, so a null value leaves an empty spot in
        /// the message instead of failing.
        /// </summary>
        public PropertyCreationException(MFIdentifier property, object value)
            : base(string.Format("Error creating property: {0} with value {1}", property, value))
        {
        }

        public PropertyCreationException(MFIdentifier property, object value, Exception innerException)
            : base(string.Format("Error creating property: {0} with value {1}", property, value), innerException)
        {
        }

        protected PropertyCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
