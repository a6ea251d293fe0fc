/*
 * Gives validation rule failures their own exception type, with the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Validator.Exceptions
{
    [Serializable]
    public class ValidationRuleException : Exception
    {
        public ValidationRuleException()
        {
        }

        public ValidationRuleException(string message) : base(message)
        {
        }

        public ValidationRuleException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The class adds no fields, so the base Exception restores the message and inner
        /// exception.
        /// </summary>
        protected ValidationRuleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
