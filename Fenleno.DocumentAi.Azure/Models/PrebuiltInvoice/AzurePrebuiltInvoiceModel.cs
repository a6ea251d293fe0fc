/*
 * Configures the prebuilt invoice model. Its OutputTerms expand AzurePrebuiltInvoiceTerms first by
 * the list suffixes and then by the address and currency prefixes. With no output options or
 * features, only the model's typed fields and any returned key-value pairs become suggestions, and
 * input terms are ignored.
 */
using Azure.AI.DocumentIntelligence;
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltInvoice
{
    public class AzurePrebuiltInvoiceModel : AzurePrebuiltModel
    {
        public override string ModelId => "prebuilt-invoice";
        /// <summary>
        /// Rebuilt through both expansion passes on every read, because the property is
        /// expression-bodied.
        /// </summary>
        public override string[] OutputTerms => CreateOutputTerms(AzurePrebuiltInvoiceTerms.Terms, AzurePrebuiltInvoiceTerms.SubtermsDict);
        public override string[] SupportedFileExtensions => new string[] { ".pdf", ".tiff", ".png", ".jpg", ".jpeg", ".bmp" };
        public override AiModelTermSource[] SupportedPropertySources => new[] { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromOutputTerms };
        public override List<AnalyzeOutputOption> SupportedOutputOptions { get; } = new List<AnalyzeOutputOption>
        {
           
        };

        public override List<DocumentAnalysisFeature> SupportedFeatures { get; } = new List<DocumentAnalysisFeature>
        {

        };
        public AzurePrebuiltInvoiceModel(DocumentIntelligenceClient documentIntelligenceClient) : base(documentIntelligenceClient)
        {

        }

        public override string[] DocumentTypes => Array.Empty<string>();
    }
}
