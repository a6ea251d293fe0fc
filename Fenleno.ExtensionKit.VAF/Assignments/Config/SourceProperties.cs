/*
 * Names the lookup property on a source object where a reference to a newly created completion is
 * stored. The setting is optional and restricted to single- or multi-select lookup property
 * definitions.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Assignments.Config
{
    [DataContract]
    public class SourceProperties
    {
        [DataMember(Order = 1, Name = "CompletionsProperty")]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label ="Completions property",IsRequired=false, DefaultValue=null,HelpText="Completion reference that will be added to source object when completion is created.")]
        public MFIdentifier CompletionPropertyDef { get => completionPropDef; set => completionPropDef = value; }

        /// <summary>
        /// Has no initializer, so the setting stays null when it is not configured.
        /// </summary>
        MFIdentifier completionPropDef;
    }
}
