/*
 * Classifies a document with one custom Azure Document Intelligence classifier and reports the
 * result as a single suggestion labeled __CLASS__. ClassifyDocument blocks on the async call and
 * turns any failure into a logged error and an empty list. The async method sends the file bytes
 * and page selection, waits for the operation to finish, and reads only the first classified
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.AI.DocumentIntelligence;
using NLog;

namespace Fenleno.DocumentAi.Azure.Models
{
    public class AzureCustomClassifier : ClassifierModel
    {
        private static ILogger Logger { get; } = LogManager.GetCurrentClassLogger();

        private readonly DocumentIntelligenceClient _documentIntelligenceClient;

        public override string ServiceKey => "AzureDocumentIntelligenceService";
        public sealed override string ModelId { get; set; }

        public override string[] SupportedFileExtensions => new[] { "pdf", "tiff", "png", "jpg", "jpeg", "bmp", "docx" };
        public override string[] DocumentTypes { get; set; } = Array.Empty<string>();

        public AzureCustomClassifier(string endpoint, string apiKey, string modelId, IReadOnlyDictionary<string, ClassifierDocumentTypeDetails> documentTypes)
        {
            ModelId = modelId;
            // Only the document type names are kept, and a null map leaves an empty array.
            DocumentTypes = documentTypes?.Keys.ToArray() ?? Array.Empty<string>();
            // Each instance owns its own client, and new Uri throws on a null or relative
            // endpoint.
            _documentIntelligenceClient = new DocumentIntelligenceClient(new Uri(endpoint), new AzureKeyCredential(apiKey));
        }

        protected AzureCustomClassifier()
        {
        }

        public override IEnumerable<AiSuggestion> ClassifyDocument(AiDocument document,
            string systemInstructions = null, IEnumerable<AiDocument> examples = null)
        {
            var aiSuggestions = new List<AiSuggestion>();
            try
            {
                // GetAwaiter().GetResult() rethrows the original exception instead of an
                // AggregateException, so the catch below receives the service's own error.
                var result = ClassifyDocumentAsync(document).GetAwaiter().GetResult();
                aiSuggestions.AddRange(result);
                return aiSuggestions;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Classifying with model {ModelId} failed.", ModelId);
            }
            return aiSuggestions;
        }

        protected virtual async Task<IEnumerable<AiSuggestion>> ClassifyDocumentAsync(AiDocument document)
        {
            var aiSuggestions = new List<AiSuggestion>();

            var request = new ClassifyDocumentOptions(ModelId, BinaryData.FromBytes(document.FileContent))
            {
                Pages = document.FilePages
            };

            // WaitUntil.Completed keeps the await going until the long-running operation finishes,
            // so Value holds the final result.
            var response = await _documentIntelligenceClient.ClassifyDocumentAsync(WaitUntil.Completed, request);
            var analyzedDocument = response?.Value?.Documents?.FirstOrDefault();
            // If the response, its value or its document list is missing or empty, no suggestion
            // is returned.
            if (analyzedDocument == null) return aiSuggestions;

            aiSuggestions.Add(AiSuggestion.Create(analyzedDocument.DocumentType,analyzedDocument.Confidence, "__CLASS__"));
            return aiSuggestions;
        }

    }
}
