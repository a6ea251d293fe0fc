/*
 * Exception raised when computing an auto-number fails; the three-argument constructor puts the
 * property and object version into the message and keeps the cause as the inner exception.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using System;
using Fenleno.VAF.Helpers.Extensions;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.AutoNumberingProperties
{
    [Serializable]
    public class AutoNumberingException : Exception
    {
        public AutoNumberingException() { }

        public AutoNumberingException(string message) : base(message) { }

        public AutoNumberingException(MFIdentifier property, ObjVerEx obj, Exception innerException) 
            : base($"Error calculating auto number for property {property} on object {obj?.TryGetObjVerString()}.", innerException)
        { }

        /// <summary>
        /// Serialization constructor that lets the serializable exception be rebuilt from
        /// SerializationInfo.
        /// </summary>
        protected AutoNumberingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
