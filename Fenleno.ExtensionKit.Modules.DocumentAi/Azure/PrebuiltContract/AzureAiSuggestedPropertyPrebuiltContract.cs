/*
 * Maps a field of the prebuilt-contract model to a property. Unlike the Parties and Jurisdictions
 * variants, its name options have no list filter, and it does not pin the array-to-text or
 * overwrite settings.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltContract
{
    [DataContract]
    [JsonConfEditor(NameMember = "PropertyName")]
    public class AzureAiSuggestedPropertyPrebuiltContract : AzureAiSuggestedProperty
    {
        [DataMember(Order = 1, Name = "PropertyName")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-contract")]
        [TextEditor(IsRequired = false, Label = "Property name", HelpText = "Unique prebuilt property name.",
            TypeEditor = "options")]
        public override string PropertyName { get; set; }
    }
}
