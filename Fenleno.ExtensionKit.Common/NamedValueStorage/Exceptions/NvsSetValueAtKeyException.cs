/*
 * Reports a failed write of a value at one key in an NVS namespace. The message is built once from
 * the namespace, type and key and passed to the base exception, while only the key is kept on the
 * exception and added to the serialized data.
 */
using System;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage.Exceptions;

[Serializable]
public class NvsSetValueAtKeyException : NvsOperationException
{
    public string Key { get; }

    /// <summary>
    /// Returns the text fixed at construction instead of rebuilding it from the properties.
    /// </summary>
    public override string Message => base.Message;

    private static string GetMessage(MFNamedValueType type, string @namespace, string key)
    {
        return $"Error setting {type} value at key {key} in NVS namespace {@namespace}.";
    }

    public NvsSetValueAtKeyException(string @namespace, MFNamedValueType type, string key)
        : base(GetMessage(type, @namespace, key))
    {
        Key = key;
    }

    public NvsSetValueAtKeyException(string @namespace, MFNamedValueType type, string key, Exception e)
        : base (GetMessage(type, @namespace, key), e)
    {
        Key = key;
    }

    protected NvsSetValueAtKeyException(SerializationInfo info, StreamingContext context)
        : base (info, context) { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(Key), Key);
    }
}
