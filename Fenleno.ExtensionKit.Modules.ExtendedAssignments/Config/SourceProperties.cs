/*
 * Holds the source side of a filter rule: a lookup or multi-select lookup property definition on
 * the source object. The help text says this property receives the completion reference, and it
 * may be left empty.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config
{
    [DataContract]
    public class SourceProperties
    {
        [DataMember( Order = 1, Name = "CompletionsProperty" )]
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup }, Required = false, AllowEmpty = true )]
        [JsonConfEditor( Label = "Completions property", IsRequired = false, DefaultValue = null, HelpText = "Completion reference that will be added to source object when completion is created." )]
        public MFIdentifier CompletionPropertyDef { get; set; }
    }
}
