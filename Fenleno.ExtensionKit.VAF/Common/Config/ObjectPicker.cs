/*
 * Configuration item naming one vault object by object type and integer ID; either may be left
 * empty, defaults to null, and is serialized as ObjectType and ID.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    using MFiles.VAF.Configuration;
    using MFilesAPI;
    using System.Runtime.Serialization;

    [DataContract]
    public class ObjectPicker
    {
        [DataMember(Order = 1, Name = "ObjectType")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(DefaultValue = null, Label = "Object Type")]
        public MFIdentifier Type { get; set; } = null;

        [DataMember(Order = 2)]
        [JsonConfIntegerEditor(DefaultValue = null)]
        public int? ID { get; set; } = null;
    }
}
