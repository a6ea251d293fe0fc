/*
 * Classifies a document into one of a fixed set of labels. It extracts the document's text locally
 * and asks a chat-completions deployment to choose a label under a JSON schema built from those
 * labels. ClassifyDocument composes system instructions from the configured descriptions and any
 * example documents, then sends one system and one user message through FoundryHttpApiClient. Each
 * returned field becomes suggestions for the __CLASS__ term. Page and token counts of the latest
 * call stay on the instance for callers to read afterwards, and class definitions with blank
 * labels are ignored throughout.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.DocumentAi.SuggestionAdapter;
using Fenleno.DocumentAi.TextExtractor;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Models
{
    public class MicrosoftFoundryImlClassifierModel : ClassifierModel
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly MicrosoftFoundryService _service;
        private readonly List<ImlClassDefinition> _classDefinitions;
        private readonly TextExtractionService TextExtractionService = TextExtractionServiceFactory.CreateDefault();

        public sealed override string ModelId { get; set; }

        public override string ServiceKey => nameof(MicrosoftFoundryService);

        /// <summary>
        /// Falls back to an empty array if the extraction service or its format list is null.
        /// </summary>
        public override string[] SupportedFileExtensions =>
            TextExtractionService?.SupportedFormats()?.ToArray() ?? System.Array.Empty<string>();

        public override string[] DocumentTypes
        {
            // Labels are derived from the class definitions on every read; the setter discards
            // assigned values.
            get => _classDefinitions
                .Where(c => !string.IsNullOrWhiteSpace(c.ClassLabel))
                .Select(c => c.ClassLabel)
                .ToArray();
            set { }
        }

        /// <summary>Total token usage reported by the API call made during the last invocation.</summary>
        public int LastCallTokenUsage { get; private set; }
        /// <summary>Number of pages processed by text extraction in the last invocation.</summary>
        public int LastCallPagesProcessed { get; private set; }

        /// <summary>
        /// Optional system instructions supplementing class descriptions. Used when the binding
        /// does not supply per-call system instructions via the parameter list.
        /// </summary>
        public string SystemInstructions { get; set; }

        public class ImlClassDefinition
        {
            public string ClassLabel { get; set; }
            public int ClassId { get; set; }
            public string Description { get; set; }
        }

        public MicrosoftFoundryImlClassifierModel(
            string modelId,
            MicrosoftFoundryService service,
            IEnumerable<ImlClassDefinition> classDefinitions)
        {
            ModelId = modelId;
            _service = service;
            // A null sequence yields a model with no labels, so the schema and DocumentTypes are
            // empty.
            _classDefinitions = classDefinitions != null ? classDefinitions.ToList() : new List<ImlClassDefinition>();
        }

        public override IEnumerable<AiSuggestion> ClassifyDocument(
            AiDocument document,
            string systemInstructions = null,
            IEnumerable<AiDocument> examples = null)
        {
            var result = new List<AiSuggestion>();

            var ocrLanguages = document.OcrLanguages?.ToList();
            if (!TextExtractionService.TryExtractText(
                document.FileContent,
                document.FileExtension,
                out string documentText,
                out int pagesProcessed,
                document.FilePages,
                ocrLanguages))
            {
                Logger.Warn("Failed to extract text from document {DocumentName}. Skipping classification.", document.FileName);
                // Reset so that a failed extraction does not report the page count of an earlier
                // call.
                LastCallPagesProcessed = 0;
                return result;
            }

            LastCallPagesProcessed = pagesProcessed;

            // Examples are materialized once, so BuildSystemInstructions can test for them and
            // iterate them without enumerating the caller's sequence twice.
            string instructions = BuildSystemInstructions(systemInstructions, examples?.ToList());
            // The schema is built from the same non-blank labels that DocumentTypes returns.
            string schemaJson = AiInputTermSchemaBuilder.BuildJsonSchemaClassify(
                _classDefinitions
                    .Where(c => !string.IsNullOrWhiteSpace(c.ClassLabel))
                    .Select(c => c.ClassLabel)
                    .ToList());

            var messages = new[]
            {
                new FoundryApiMessage { Role = "system", Content = instructions },
                new FoundryApiMessage { Role = "user", Content = "Classify the following document content:\n\n" + documentText }
            };

            var apiResult = FoundryHttpApiClient.CallChatCompletions(
                _service.GetInferenceEndpoint(),
                _service.GetAccessToken(),
                ModelId,
                messages,
                schemaJson);

            // A null result from a failed call records zero tokens.
            LastCallTokenUsage = apiResult?.TotalTokens ?? 0;

            if (apiResult?.Fields == null || apiResult.Fields.Count == 0)
            {
                Logger.Warn("Classify document returned no content for document {DocumentName}", document.FileName);
                return result;
            }

            // Every field of the reply is parsed against the __CLASS__ term, whatever its key in
            // the reply.
            var adapter = new JTokenSuggestionAdapter(this);
            foreach (var field in apiResult.Fields)
                result.AddRange(adapter.ParseSuggestion(field.Value, "__CLASS__", false));

            return result;
        }

        private string BuildSystemInstructions(string overrideInstructions, List<AiDocument> examples)
        {
            // Precedence runs from a non-blank per-call argument, to the SystemInstructions
            // property, to the built-in default. Class descriptions and examples are appended to
            // whichever text wins.
            string baseInstructions = string.IsNullOrWhiteSpace(overrideInstructions)
                ? (string.IsNullOrWhiteSpace(SystemInstructions) ? "You are a document classification assistant. Classify documents using ONLY the labels provided. Do NOT invent, rename or create new labels." : SystemInstructions)
                : overrideInstructions;

            foreach (var classDef in _classDefinitions.Where(c => !string.IsNullOrWhiteSpace(c.ClassLabel)))
            {
                // Classes without a description add nothing. For a class 'Invoice' described as
                // 'billing document', the text gains a blank line followed by Class 'Invoice':
                // billing document.
                if (!string.IsNullOrWhiteSpace(classDef.Description))
                    baseInstructions += $"\n\nClass '{classDef.ClassLabel}': {classDef.Description}";
            }

            if (examples != null && examples.Any())
            {
                foreach (var example in examples)
                {
                    // An example whose text cannot be extracted is skipped without logging; each
                    // successful one appends its full text followed by its own ClassLabel.
                    if (TextExtractionService.TryExtractText(
                        example.FileContent,
                        example.FileExtension,
                        out string exampleText,
                        out _,
                        example.FilePages,
                        example.OcrLanguages))
                    {
                        baseInstructions += $"\n\nExample Document Content:\n{exampleText}\nClass Label: {example.ClassLabel}";
                    }
                }
            }

            return baseInstructions;
        }

        public int GetClassIdForLabel(string label)
        {
            // The match ignores case, the first match wins, and -1 is returned when no definition
            // has the label; 'invoice' finds a class labelled 'Invoice'.
            return _classDefinitions
                .FirstOrDefault(c => string.Equals(c.ClassLabel, label, System.StringComparison.OrdinalIgnoreCase))
                ?.ClassId ?? -1;
        }

    }
}
