/*
 * Extracts named fields from a document. It extracts the document's text locally and asks a
 * chat-completions deployment to fill a JSON schema built from the configured properties.
 * ExtractDocumentMetadata turns the properties into input terms, sends one system and one user
 * message through FoundryHttpApiClient, and maps each returned key to suggestions under that key's
 * name. Page and token counts of the latest call are kept on the instance. Properties with a blank
 * QueryField are left out of both the schema and OutputTerms.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.DocumentAi.SuggestionAdapter;
using Fenleno.DocumentAi.TextExtractor;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Models
{
    public class MicrosoftFoundryImlExtractionModel : ExtractionModel
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly MicrosoftFoundryService _service;
        private readonly List<ImlExtractionProperty> _properties;
        private readonly string _systemInstructions;
        private readonly TextExtractionService TextExtractionService = TextExtractionServiceFactory.CreateDefault();

        public override string ModelId { get; }

        public override string ServiceKey => nameof(MicrosoftFoundryService);

        public override string[] SupportedFileExtensions =>
            TextExtractionService?.SupportedFormats()?.ToArray() ?? System.Array.Empty<string>();

        public override AiModelTermSource[] SupportedPropertySources => new[] { AiModelTermSource.FromInputTerms };

        public override string[] DocumentTypes => System.Array.Empty<string>();

        /// <summary>
        /// Uses the same filter as BuildInputTerms, so the advertised output terms match the fields
        /// requested from the model.
        /// </summary>
        public override string[] OutputTerms => _properties
            .Where(p => !string.IsNullOrWhiteSpace(p.QueryField))
            .Select(p => p.QueryField)
            .ToArray();

        public int ClassId { get; }

        /// <summary>Total token usage reported by the API call made during the last invocation.</summary>
        public int LastCallTokenUsage { get; private set; }
        /// <summary>Number of pages processed by text extraction in the last invocation.</summary>
        public int LastCallPagesProcessed { get; private set; }

        public class ImlExtractionProperty
        {
            public string QueryField { get; set; }
            public string QueryFieldDescription { get; set; }
        }

        public MicrosoftFoundryImlExtractionModel(
            string modelId,
            MicrosoftFoundryService service,
            IEnumerable<ImlExtractionProperty> properties,
            int classId,
            string systemInstructions = null)
        {
            ModelId = modelId;
            _service = service;
            _properties = properties != null ? properties.ToList() : new List<ImlExtractionProperty>();
            ClassId = classId;
            // Only null selects the default text. An empty string is kept as is, though a
            // non-blank per-call argument still overrides it.
            _systemInstructions = systemInstructions ??
                "You are a document data extraction assistant. " +
                "Extract the requested fields from the document content. " +
                "Return null or an empty string for fields that cannot be found.";
        }

        public override IEnumerable<AiSuggestion> ExtractDocumentMetadata(
            AiDocument document,
            IEnumerable<AiInputTerm> aiInputTerms = null,
            string systemInstructions = "")
        {
            var result = new List<AiSuggestion>();

            var inputTerms = BuildInputTerms();
            // A blank argument, including the default empty string, falls back to the
            // constructor's instructions.
            string instructions = string.IsNullOrWhiteSpace(systemInstructions) ? _systemInstructions : systemInstructions;

            // Checked before text extraction, so a model with no usable properties returns no
            // suggestions without reading the document.
            if (inputTerms == null || !inputTerms.Any())
            {
                Logger.Warn("No input terms configured for extraction of document {DocumentName} with model {ModelId}", document.FileName, ModelId);
                return result;
            }

            if (!TextExtractionService.TryExtractText(
                document.FileContent,
                document.FileExtension,
                out string documentText,
                out int pagesProcessed,
                document.FilePages,
                document.OcrLanguages))
            {
                Logger.Warn("Text extraction failed for document {DocumentName} with model {ModelId}", document.FileName, ModelId);
                // Reset so that a failed extraction does not report an earlier call's page count.
                LastCallPagesProcessed = 0;
                return result;
            }

            LastCallPagesProcessed = pagesProcessed;

            // Term labels are joined with commas ahead of the text. Labels A and B give the prompt
            // line followed by A, B, then a blank line and the document content.
            string userContent = "Extract the following fields from the document:\n" +
                string.Join(", ", inputTerms.Select(t => t.Label)) +
                "\n\nDocument content:\n" + documentText;

            string schemaJson = AiInputTermSchemaBuilder.BuildJsonSchemaExtract(inputTerms);

            var messages = new[]
            {
                new FoundryApiMessage { Role = "system", Content = instructions },
                new FoundryApiMessage { Role = "user", Content = userContent }
            };

            var apiResult = FoundryHttpApiClient.CallChatCompletions(
                _service.GetInferenceEndpoint(),
                _service.GetAccessToken(),
                ModelId,
                messages,
                schemaJson);

            // A failed call records zero tokens.
            LastCallTokenUsage = apiResult?.TotalTokens ?? 0;

            if (apiResult?.Fields == null || apiResult.Fields.Count == 0)
            {
                Logger.Warn("No chat completion response received for document {DocumentName}", document.FileName);
                return result;
            }

            var adapter = new JTokenSuggestionAdapter(this);
            // Each top-level key in the reply is passed as the term name for its value, so a key
            // named after a configured field maps back to that field.
            foreach (var field in apiResult.Fields)
                result.AddRange(adapter.ParseSuggestion(field.Value, field.Key, false));

            return result;
        }

        private List<AiInputTerm> BuildInputTerms()
        {
            return _properties
                .Where(p => !string.IsNullOrWhiteSpace(p.QueryField))
                .Select(p => new AiInputTerm(p.QueryField, p.QueryFieldDescription ?? ""))
                .ToList();
        }
    }
}
