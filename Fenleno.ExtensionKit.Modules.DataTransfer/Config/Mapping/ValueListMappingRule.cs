/*
 * Pairs a source value list, named by a MappingSource, with a required target M-Files value list.
 * Import keeps a list of these next to its object mapping rules and shows both under the same
 * condition. The editor labels each entry by its target value list.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping
{
    [DataContract]
    [JsonConfEditor(NameMember = "TargetValueList")]
    public class ValueListMappingRule
    {
        [DataMember(Order = 1, Name = "SourceValueList")]
        [JsonConfEditor(Label = "Source value list",
           HelpText = "Source value list.",
           IsRequired = true)]
        public MappingSource SourceValueList { get; set; }

        [DataMember(Order = 1, Name = "TargetValueList")]
        [MFValueList(AllowEmpty = false)]
        [JsonConfEditor(Label = "Target value list",
            HelpText = "Target value list.",
            IsRequired = true)]
        public MFIdentifier TargetValueList { get; set; }
    }
}
