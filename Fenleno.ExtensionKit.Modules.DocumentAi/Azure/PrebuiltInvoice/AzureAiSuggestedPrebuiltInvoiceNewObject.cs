/*
 * Defines a new-object configuration for the invoice model that can also fill array-valued invoice
 * fields. SetArrayPropertyKey names the array the created objects come from, and the editor offers
 * keys through AzureAiTermOptions with a "__LIST__" argument. Each key has its own typed list of
 * property mappings, which the editor shows only when that key is chosen and the cardinality is
 * 'Array'. SetArrayProperties maps the chosen key back to its list, so consumers of
 * AiSuggestedNewObject get the matching mappings.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice
{
    [DataContract]
    [JsonConfEditor(NameMember = "Label")]
    public sealed class AzureAiSuggestedPrebuiltInvoiceNewObject
        : AiSuggestedNewObject
    {
        /// <summary>
        /// Defaults to "Items" and is shown only for 'Array' cardinality. The stored value may
        /// carry a "__LIST__" marker, which SetArrayProperties strips before matching.
        /// </summary>
        [DataMember(Name = "NewObjectSetArrayProperty", Order = 5), JsonConfEditor(
            Label = "Array property key",
            IsRequired = false,
            Hidden = true,
            TypeEditor = "options",
            ShowWhen = ".parent._children{ .key == 'NewObjectCardinality' && .value == 'Array' }",
            DefaultValue = "Items",
            HelpText = "Set properties and files on newly created object(s)."
        ), ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", AzureTermOptions.PrebuiltInvoice, "__LIST__")]
        public override string SetArrayPropertyKey { get; set; } = "Items";

        /// <summary>
        /// The four typed lists are serialized separately. A mapping configured for one key is kept
        /// when another key is selected, but SetArrayProperties does not return it.
        /// </summary>
        [DataMember(Name = "NewObjectSetArrayPropertiesPaymentDetails", Order = 6), JsonConfEditor(
            Label = "Set payment details properties",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' } && ._children{ .key == 'NewObjectSetArrayProperty' && .value *== 'PaymentDetails' }}",
            HelpText = "Set properties and files on newly created payment details object(s)."
        )]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltInvoicePaymentDetails> SetArrayPropertiesPaymentDetails { get; set; }

        [DataMember(Name = "NewObjectSetArrayPropertiesTaxDetails", Order = 7), JsonConfEditor(
            Label = "Set tax details properties",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' } && ._children{ .key == 'NewObjectSetArrayProperty' && .value *== 'TaxDetails' }}",
            HelpText = "Set properties and files on newly created tax details object(s)."
        )]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltInvoiceTaxDetails> SetArrayPropertiesTaxDetails { get; set; }

        /// <summary>
        /// The ShowWhen text, the data member name and the switch case all use the key
        /// 'PaidInFourInstallements', so they must stay identical.
        /// </summary>
        [DataMember(Name = "NewObjectSetArrayPropertiesPaidInFourInstallements", Order = 8), JsonConfEditor(
            Label = "Set pad installements properties",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' } && ._children{ .key == 'NewObjectSetArrayProperty' && .value *== 'PaidInFourInstallements' }}",
            HelpText = "Set properties and files on newly created paid in four installements object(s)."
        )]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltInvoicePaidInFourInstallements> SetArrayPropertiesPaidInFourInstallements { get; set; }

        [DataMember(Name = "NewObjectSetArrayPropertiesItems", Order = 9), JsonConfEditor(
            Label = "Set items properties",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'NewObjectCardinality' && .value == 'Array' } && ._children{ .key == 'NewObjectSetArrayProperty' && .value *== 'Items' }}",
            HelpText = "Set properties and files on newly created items object(s)."
        )]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltInvoiceItems> SetArrayPropertiesItems { get; set; }

        public override IEnumerable<AiSuggestedProperty> SetArrayProperties
        {
            get
            {
                // Every "__LIST__" occurrence is removed before matching, so "__LIST__TaxDetails"
                // becomes "TaxDetails" and selects the tax details list. A null key or any other
                // value gives an empty sequence.
                switch (this.SetArrayPropertyKey?.Replace("__LIST__", ""))
                {
                    case "PaymentDetails":
                        return this.SetArrayPropertiesPaymentDetails;
                    case "TaxDetails":
                        return this.SetArrayPropertiesTaxDetails;
                    case "PaidInFourInstallements":
                        return this.SetArrayPropertiesPaidInFourInstallements;
                    case "Items":
                        return this.SetArrayPropertiesItems;
                    default:
                        return Enumerable.Empty<AiSuggestedProperty>();
                }
            }
        }
    }
}
