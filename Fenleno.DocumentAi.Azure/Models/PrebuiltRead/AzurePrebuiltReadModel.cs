/*
 * Configures the prebuilt read model to request a searchable PDF together with barcodes and
 * languages. Because Pdf is in SupportedOutputOptions, CallPrebuiltModel fetches the PDF after
 * analysis and adds it as "__FILE__OcrPdf", the only output term listed here. Input terms are
 * never sent, since QueryFields is absent.
 */
using Azure.AI.DocumentIntelligence;
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi.Azure.Models.PrebuiltRead
{
    public class AzurePrebuiltReadModel : AzurePrebuiltModel
    {
        public override string ModelId => "prebuilt-read";
        public override string[] OutputTerms => new string[] { "__FILE__OcrPdf" };
        public override string[] SupportedFileExtensions => new string[] { ".pdf", ".tiff", ".png", ".jpg", ".jpeg", ".bmp" };
        public override AiModelTermSource[] SupportedPropertySources => Array.Empty<AiModelTermSource>();
        /// <summary>
        /// Unlike the other models, these getters build a new list on each read.
        /// </summary>
        public override List<DocumentAnalysisFeature> SupportedFeatures
        {
            get
            {
                return
                [
                    DocumentAnalysisFeature.Barcodes,
                    DocumentAnalysisFeature.Languages
                ];
            }
        }

        public override List<AnalyzeOutputOption> SupportedOutputOptions
        {
            get
            {
                return
                [
                    AnalyzeOutputOption.Pdf
                ];
            }
        }

        public override string[] DocumentTypes => Array.Empty<string>();

        public AzurePrebuiltReadModel(DocumentIntelligenceClient documentIntelligenceClient) : base(documentIntelligenceClient)
        {
        }
    }
}
