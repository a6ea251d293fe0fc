/*
 * Maps one field of each item in the prebuilt-invoice model's Items list to a property. The editor
 * lists only that list's names and hides the picker when the sibling SetFromModel value is false.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice
{
    [DataContract]
    [JsonConfEditor(NameMember = "PropertyName")]
    public class AzureAiSuggestedPropertyPrebuiltInvoiceItems : AzureAiSuggestedProperty
    {
        [DataMember(Order = 1, Name = "PropertyName")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-invoice", "__LIST__", "Items")]
        [TextEditor(IsRequired = false, Label = "Property name", HelpText = "Unique prebuilt property name.",
            HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }",
            TypeEditor = "options")]
        public override string PropertyName { get; set; }

        /// <summary>
        /// Getter-only and not serialized, so configuration can never mark this mapping as an input
        /// term. The JSON and overwrite defaults below are also never loaded from saved data.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsInputTerm => false;

        [IgnoreDataMember]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Json;

        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
