/*
 * Exception type for errors raised while evaluating property conditions, with the standard
 * constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions.Exceptions
{
    [Serializable]
    public class PropertyConditionException : Exception
    {
        public PropertyConditionException()
        {
        }

        public PropertyConditionException(string message)
            : base(message)
        {
        }

        public PropertyConditionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that restores the exception from serialized data through the
        /// base class.
        /// </summary>
        protected PropertyConditionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
