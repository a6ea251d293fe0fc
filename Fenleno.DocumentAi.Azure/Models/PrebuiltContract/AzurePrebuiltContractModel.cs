/*
 * Configures the prebuilt contract model with no extra output options or features. As a result,
 * input terms are not sent as query fields and no PDF is fetched. Its output terms come from
 * AzurePrebuiltContractTerms through both expansion passes and are recomputed on every read of
 * OutputTerms.
 */
using Azure.AI.DocumentIntelligence;
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltContract
{
    public class AzurePrebuiltContractModel : AzurePrebuiltModel
    {
        public override string ModelId => "prebuilt-contract";
        public override string[] OutputTerms => CreateOutputTerms(AzurePrebuiltContractTerms.Terms, AzurePrebuiltContractTerms.SubtermsDict);
        public override string[] SupportedFileExtensions => new string[] { ".pdf", ".tiff", ".png", ".jpg", ".jpeg", ".bmp" };
        public override AiModelTermSource[] SupportedPropertySources => new[] { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromOutputTerms };
        /// <summary>
        /// Created once per instance. Because the list is left empty, it adds nothing to the
        /// analysis request.
        /// </summary>
        public override List<AnalyzeOutputOption> SupportedOutputOptions { get; } = new List<AnalyzeOutputOption>
        {

        };

        public override List<DocumentAnalysisFeature> SupportedFeatures { get; } = new List<DocumentAnalysisFeature>
        {

        };

        public AzurePrebuiltContractModel(DocumentIntelligenceClient documentIntelligenceClient) : base(documentIntelligenceClient)
        {

        }

        public override string[] DocumentTypes => Array.Empty<string>();
    }
}
