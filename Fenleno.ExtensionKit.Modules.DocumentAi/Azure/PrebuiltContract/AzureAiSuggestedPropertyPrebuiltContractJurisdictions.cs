/*
 * Maps one field of each item in the prebuilt-contract model's Jurisdictions list to a property.
 * The editor offers only names from that list.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltContract
{
    [DataContract]
    [JsonConfEditor(NameMember = "PropertyName")]
    public class AzureAiSuggestedPropertyPrebuiltContractJurisdictions : AzureAiSuggestedProperty
    {
        [DataMember(Order = 1, Name = "PropertyName")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-contract", "__LIST__", "Jurisdictions")]
        [TextEditor(IsRequired = false, Label = "Property name", HelpText = "Unique prebuilt property name.",
            TypeEditor = "options")]
        public override string PropertyName { get; set; }

        /// <summary>
        /// Excluded from serialization, so saved configuration never supplies this value or the one
        /// below. Every instance therefore turns arrays into JSON text and overwrites existing
        /// values.
        /// </summary>
        [IgnoreDataMember]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Json;

        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
