/*
 * Serializable configuration that picks one object by object type and ID, where both may be left
 * empty, so readers must handle a null Type or ID.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class ObjectPicker
    {
        [DataMember(Order = 1, Name = "ObjectType")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(Label = "Object type", IsRequired = false)]
        public MFIdentifier Type { get; set; }

        [DataMember(Order = 2, Name = "ID")]
        [JsonConfIntegerEditor(Label = "Object ID", IsRequired = false, DefaultValue = null)]
        public int? ID { get; set; }
    }
}
