/*
 * Configures the prebuilt layout model, which has no fixed output terms and relies on the caller's
 * input terms. Because QueryFields is enabled, each input term's Label is sent as a query field.
 * The KeyValuePairs feature asks the service for key-value pairs, which CallPrebuiltModel turns
 * into suggestions labelled by each key's text.
 */
using Azure.AI.DocumentIntelligence;
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltLayout
{
    public class AzurePrebuiltLayoutModel : AzurePrebuiltModel
    {
        public override string ModelId => "prebuilt-layout";
        public override string[] OutputTerms => Array.Empty<string>();
        public override string[] SupportedFileExtensions => new string[] { ".pdf", ".tiff", ".png", ".jpg", ".jpeg", ".bmp" };
        public override AiModelTermSource[] SupportedPropertySources => new AiModelTermSource[] { AiModelTermSource.FromOutputTerms, AiModelTermSource.FromInputTerms };

        public override string[] DocumentTypes => Array.Empty<string>();
        public override List<AnalyzeOutputOption> SupportedOutputOptions { get; } = new List<AnalyzeOutputOption>
        {

        };
        /// <summary>
        /// Each feature is added one by one to the request. Removing QueryFields here stops input
        /// terms from being sent at all.
        /// </summary>
        public override List<DocumentAnalysisFeature> SupportedFeatures { get; } = new List<DocumentAnalysisFeature>
        {
            DocumentAnalysisFeature.QueryFields,
            DocumentAnalysisFeature.Barcodes,
            DocumentAnalysisFeature.KeyValuePairs,
            DocumentAnalysisFeature.Languages,
            DocumentAnalysisFeature.OcrHighResolution,
            DocumentAnalysisFeature.FontStyling,
            DocumentAnalysisFeature.Formulas
        };
        public AzurePrebuiltLayoutModel(DocumentIntelligenceClient documentIntelligenceClient) : base(documentIntelligenceClient)
        {
        }
    }
}
