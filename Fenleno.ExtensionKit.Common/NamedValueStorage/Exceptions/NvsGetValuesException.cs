/*
 * Exception for a failed read of a whole named value storage namespace. Unlike the per-key
 * exceptions it carries no key, and its message names only the value type and the namespace.
 */
using System;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage.Exceptions
{
    [Serializable]
    public class NvsGetValuesException : NvsOperationException
    {
        #region Ctors

        /// <summary>
        /// Returns the message built from the namespace and type passed to the constructor.
        /// </summary>
        public override string Message => base.Message;

        /// <summary>
        /// Static so it can be called in the base constructor argument list, before the instance
        /// exists.
        /// </summary>
        private static string GetMessage(MFNamedValueType type, string @namespace)
        {
            return $"Error getting {type} values in NVS namespace {@namespace}.";
        }

        public NvsGetValuesException(string @namespace, MFNamedValueType type)
            : base(GetMessage(type, @namespace))
        {
        }

        public NvsGetValuesException(string @namespace, MFNamedValueType type, Exception e)
            : base(GetMessage(type, @namespace), e)
        {
        }

        protected NvsGetValuesException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
