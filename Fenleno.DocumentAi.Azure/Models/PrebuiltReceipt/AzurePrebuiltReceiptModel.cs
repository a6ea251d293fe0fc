/*
 * Configures the prebuilt receipt model, whose output terms come from AzurePrebuiltReceiptTerms.
 * The list suffixes expand in the first pass, and the merchant address and currency amounts expand
 * in the second. No output options or features are requested, so input terms are ignored and no
 * PDF is fetched.
 */
using Azure;
using Azure.AI.DocumentIntelligence;
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltReceipt
{
    public class AzurePrebuiltReceiptModel : AzurePrebuiltModel
    {
        public override string ModelId => "prebuilt-receipt";
        public override string[] OutputTerms => CreateOutputTerms(AzurePrebuiltReceiptTerms.Terms, AzurePrebuiltReceiptTerms.SubtermsDict);
        public override string[] SupportedFileExtensions => new string[] { ".pdf", ".tiff", ".png", ".jpg", ".jpeg", ".bmp" };
        public override AiModelTermSource[] SupportedPropertySources => new[] { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromOutputTerms };
        public override List<AnalyzeOutputOption> SupportedOutputOptions { get; } = new List<AnalyzeOutputOption>
        {
           
        };

        public override List<DocumentAnalysisFeature> SupportedFeatures { get; } = new List<DocumentAnalysisFeature>
        {
           
        };

        public AzurePrebuiltReceiptModel(DocumentIntelligenceClient documentIntelligenceClient) : base(documentIntelligenceClient)
        {
        }

        public override string[] DocumentTypes => Array.Empty<string>();
    }
}
