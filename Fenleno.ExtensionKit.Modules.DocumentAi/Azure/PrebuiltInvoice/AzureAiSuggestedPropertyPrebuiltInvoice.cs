/*
 * Maps one field of the invoice model to a property, with the field name chosen from the invoice
 * model's output terms through AzureAiTermOptions.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice
{
    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(PropertyName)
    )]
    public class AzureAiSuggestedPropertyPrebuiltInvoice
        : AzureAiSuggestedProperty
    {
        [DataMember(Name = "PropertyName", Order = 1)]
        [TextEditor(
            IsRequired = false,
            Label = "Property name",
            HelpText = "Unique prebuilt property name.",
            TypeEditor = "options",
            HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }"
        )]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", AzureTermOptions.PrebuiltInvoice)]
        public override string PropertyName { get; set; }

        /// <summary>
        /// Always false, so invoice mappings never contribute input terms to the action.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsInputTerm => false;
    }
}
