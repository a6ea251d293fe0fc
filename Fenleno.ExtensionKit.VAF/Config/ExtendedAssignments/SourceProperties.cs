/*
 * Describes the source-object side of an assignment filter through one optional setting, the
 * lookup property that receives completion references.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments
{
    [DataContract]
    public class SourceProperties
    {
        /// <summary>
        /// Serialized as CompletionsProperty although the C# member is CompletionPropertyDef;
        /// changing the DataMember name changes the stored key.
        /// </summary>
        private MFIdentifier completionPropDef;
        [DataMember(Order = 1, Name = "CompletionsProperty")]
        [MFPropertyDef(
            Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup },
            Required = false,
            AllowEmpty = true)]
        [JsonConfEditor(Label = "Completions property", IsRequired = false, DefaultValue = null, HelpText = "Completion reference that will be added to source object when completion is created.")]
        public MFIdentifier CompletionPropertyDef { get => completionPropDef; set => completionPropDef = value; }


    }
}
