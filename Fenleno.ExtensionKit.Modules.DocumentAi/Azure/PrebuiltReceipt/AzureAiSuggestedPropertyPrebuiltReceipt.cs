/*
 * Maps one field of the receipt model to a property, offering the receipt model's output terms
 * from AzureAiTermOptions as choices.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltReceipt
{
    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(PropertyName)
    )]
    public class AzureAiSuggestedPropertyPrebuiltReceipt
        : AzureAiSuggestedProperty
    {
        /// <summary>
        /// Unlike the invoice mapping, it does not override IsInputTerm and has no HideWhen rule
        /// for SetFromModel.
        /// </summary>
        [DataMember(Name = "PropertyName", Order = 1)]
        [TextEditor(
            IsRequired = false,
            Label = "Property name",
            HelpText = "Unique prebuilt property name.",
            TypeEditor = "options"
        )]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", AzureTermOptions.PrebuiltReceipt)]
        public override string PropertyName { get; set; }
    }
}
