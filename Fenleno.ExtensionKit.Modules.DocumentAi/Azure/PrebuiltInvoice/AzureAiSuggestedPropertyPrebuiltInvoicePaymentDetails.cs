/*
 * Maps one field from the prebuilt-invoice model's PaymentDetails list to a property. Options come
 * only from that list, and the picker is hidden when the sibling SetFromModel value is false.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice
{
    [DataContract]
    [JsonConfEditor(NameMember = "PropertyName")]
    public class AzureAiSuggestedPropertyPrebuiltInvoicePaymentDetails : AzureAiSuggestedProperty
    {
        [DataMember(Order = 1, Name = "PropertyName")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-invoice", "__LIST__", "PaymentDetails")]
        [TextEditor(IsRequired = false, Label = "Property name", HelpText = "Unique prebuilt property name.",
            HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }",
            TypeEditor = "options")]
        public override string PropertyName { get; set; }

        /// <summary>
        /// This flag, the JSON array behavior and the overwrite flag are all ignored by
        /// serialization. Each instance keeps these code defaults no matter what the stored
        /// configuration contains.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsInputTerm => false;

        [IgnoreDataMember]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Json;

        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
