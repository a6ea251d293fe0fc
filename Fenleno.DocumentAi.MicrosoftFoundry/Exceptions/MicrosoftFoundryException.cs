/*
 * A distinct exception type with no state of its own; each constructor passes its arguments
 * unchanged to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Exceptions
{
    [Serializable]
    public class MicrosoftFoundryException : Exception
    {
        public MicrosoftFoundryException()
        {
        }

        public MicrosoftFoundryException(string message)
            : base(message)
        {
        }

        public MicrosoftFoundryException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Needed so the type can be deserialized, as the Serializable attribute requires.
        /// </summary>
        protected MicrosoftFoundryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
