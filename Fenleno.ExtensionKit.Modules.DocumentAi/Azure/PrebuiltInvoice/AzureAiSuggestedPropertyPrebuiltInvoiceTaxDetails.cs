/*
 * Maps one field from the prebuilt-invoice model's TaxDetails list to a property. The editor
 * offers only that list's names and hides them when the sibling SetFromModel value is false.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice
{
    [DataContract]
    [JsonConfEditor(NameMember = "PropertyName")]
    public class AzureAiSuggestedPropertyPrebuiltInvoiceTaxDetails : AzureAiSuggestedProperty
    {
        [DataMember(Order = 1, Name = "PropertyName")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-invoice", "__LIST__", "TaxDetails")]
        [TextEditor(IsRequired = false, Label = "Property name", HelpText = "Unique prebuilt property name.",
            HideWhen = ".parent._children{ .key == 'SetFromModel' && .value == false }",
            TypeEditor = "options")]
        public override string PropertyName { get; set; }

        /// <summary>
        /// Cannot be set and is not serialized, so this mapping is never an input term. The
        /// following two members likewise always use JSON conversion and overwriting, regardless of
        /// saved settings.
        /// </summary>
        [IgnoreDataMember]
        public override bool IsInputTerm => false;

        [IgnoreDataMember]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Json;

        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
