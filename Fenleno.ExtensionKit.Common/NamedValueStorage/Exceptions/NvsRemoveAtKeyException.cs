/*
 * Reports a failed removal of one key from an NVS namespace. The namespace, value type and key are
 * kept on the exception so callers can read them, and the key is added to the serialized data.
 */
using System;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage.Exceptions;

[Serializable]
public class NvsRemoveAtKeyException : NvsOperationException
{
    public string Key { get; }

    /// <summary>
    /// The message is rebuilt from the stored properties each time it is read, so it follows their
    /// current values rather than the text given to the base constructor.
    /// </summary>
    public override string Message => GetMessage(Type, Namespace, Key);

    private static string GetMessage(MFNamedValueType type, string @namespace, string key)
    {
        return $"Error removing {type} key {key} from NVS namespace {@namespace}.";
    }

    public NvsRemoveAtKeyException(string @namespace, MFNamedValueType type, string key)
        : base(GetMessage(type, @namespace, key))
    {
        Namespace = @namespace;
        Key = key;
        Type = type;
    }

    public NvsRemoveAtKeyException(
        string @namespace,
        MFNamedValueType type,
        string key,
        Exception e
    )
        : base(GetMessage(type, @namespace, key), e)
    {
        Namespace = @namespace;
        Key = key;
        Type = type;
    }

    protected NvsRemoveAtKeyException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // The key is stored under the name "Key", after the base class has written its own data.
        info.AddValue(nameof(Key), Key);
    }
}
