/*
 * Exception type for rule extension errors that adds no data of its own, offering the usual
 * message and inner-exception constructors plus a protected constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Exceptions
{
    [Serializable]
    public class FileBasedRulesExtensionsException : Exception
    {
        public FileBasedRulesExtensionsException() : base()
        {
        }

        public FileBasedRulesExtensionsException(string message)
         : base(message)
        {
        }

        public FileBasedRulesExtensionsException(string message, Exception innerException)
         : base(message, innerException)
        {
        }

        protected FileBasedRulesExtensionsException(SerializationInfo info, StreamingContext context)
         : base(info, context)
        {
        }
    }
}
