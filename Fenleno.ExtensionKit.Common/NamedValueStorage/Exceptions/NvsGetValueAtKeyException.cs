/*
 * Exception for a failed read of one key from named value storage. It records the key alongside
 * the namespace and value type held by NvsOperationException, and it rebuilds its message from
 * those three values.
 */
using System;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage.Exceptions
{
    [Serializable]
    public class NvsGetValueAtKeyException : NvsOperationException
    {
        #region Fields

        private readonly string _key;

        #endregion

        #region Properties

        public string Key => _key;

        #endregion

        #region Ctors

        /// <summary>
        /// Message is recomputed from the properties on each access rather than read from the base,
        /// so it always reflects the current Namespace, Type and Key. The constructors assign all
        /// three after passing the same text to the base.
        /// </summary>
        public override string Message => GetMessage(Type, Namespace, Key);

        private static string GetMessage(MFNamedValueType type, string @namespace, string key)
        {
            return $"Error getting value under {type} key {key} in NVS namespace {@namespace}.";
        }

        public NvsGetValueAtKeyException(string @namespace, MFNamedValueType type, string key)
            : base(GetMessage(type, @namespace, key))
        {
            _key = key;
            Namespace = @namespace;
            Type = type;
        }

        public NvsGetValueAtKeyException(string @namespace, MFNamedValueType type, string key, Exception e)
            : base(GetMessage(type, @namespace, key), e)
        {
            _key = key;
            Namespace = @namespace;
            Type = type;
        }

        protected NvsGetValueAtKeyException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Key", Key);
        }
    }
}
