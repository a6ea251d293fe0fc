/*
 * Maps one field from the prebuilt-invoice model's PaidInFourInstallements list to a property. The
 * name picker is limited to that list and is hidden while the sibling SetFromModel value is false.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice
{
    [DataContract]
    [JsonConfEditor(NameMember = "PropertyName")]
    public class AzureAiSuggestedPropertyPrebuiltInvoicePaidInFourInstallements : AzureAiSuggestedProperty
    {
        [DataMember(Order = 1, Name = "PropertyName")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-invoice", "__LIST__", "PaidInFourInstallements")]
        [TextEditor(IsRequired = false, Label = "Property name", HelpText = "Unique prebuilt property name.",
            HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }",
            TypeEditor = "options")]
        public override string PropertyName { get; set; }

        /// <summary>
        /// Always false and excluded from serialization. The array-to-text and overwrite values
        /// that follow are fixed in code the same way, so saved configuration cannot change them.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsInputTerm => false;

        [IgnoreDataMember]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Json;

        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
