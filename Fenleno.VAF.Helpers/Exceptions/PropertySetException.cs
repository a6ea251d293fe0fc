/*
 * Dedicated exception type with the three usual constructors. It also has the protected
 * SerializationInfo constructor that, together with [Serializable], lets instances be serialized
 * and rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.VAF.Helpers.Exceptions
{
    [Serializable]
    public class PropertySetException : Exception
    {
        public PropertySetException()
        {
        }

        public PropertySetException(string message)
          : base(message)
        {
        }

        public PropertySetException(string message, Exception inner)
          : base(message, inner)
        {
        }

        protected PropertySetException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
