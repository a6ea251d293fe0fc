/*
 * Maps one source property, identified by a MappingSource, to a target M-Files property
 * definition. The editor labels each entry by its Target, and an ObjTypeMappingRule's Properties
 * list holds these pairs.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping
{
    [DataContract]
    [JsonConfEditor(NameMember = "Target")]
    public class PropertyMapping
    {
        [DataMember(Order = 1, Name = "Source")]
        [JsonConfEditor(Label = "Source",
           HelpText = "Source.",
           IsRequired = true)]
        public MappingSource Source { get; set; }

        [DataMember(Order = 2, Name = "Target")]
        [MFPropertyDef(AllowEmpty = false)]
        [JsonConfEditor(Label = "Target",
            HelpText = "Target property.",
            IsRequired = true)]
        public MFIdentifier Target { get; set; }
    }
}
