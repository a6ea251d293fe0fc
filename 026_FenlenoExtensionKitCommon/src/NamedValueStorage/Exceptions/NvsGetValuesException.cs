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
        /// Type and Namespace are never set by this class's constructors, so the message shows
        /// their defaults instead of the values passed in.
        /// </summary>
        public override string Message => GetMessage(Type, Namespace);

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

        /// <summary>
        /// Needed for binary serialization; Namespace and Type are not read back from info.
        /// </summary>
        protected NvsGetValuesException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
