/*
 * Pairs a lookup or multi-select lookup property with the update behaviour used when that property
 * is multi-select. NewObject uses it to describe each cross-reference it writes. The behaviour
 * defaults to Append in both the editor and the initializer.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config
{
    [DataContract]
    public class Reference
    {
        [DataMember(Order = 1, Name = "Property")]
        [MFPropertyDef(Required = false, AllowEmpty = true, Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup})]
        public MFIdentifier Property { get; set; } = null;

        [DataMember(Order = 2, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(Label = "Multi select lookup behaviour", HelpText = "If property is multi select lookup, defines how it is updated.", IsRequired = false, DefaultValue = MultiSelectLookupAndTextBehaviour.Append)]
        public MultiSelectLookupAndTextBehaviour MultiSelectLookupBehaviour { get; set; } = MultiSelectLookupAndTextBehaviour.Append;
    }
}
