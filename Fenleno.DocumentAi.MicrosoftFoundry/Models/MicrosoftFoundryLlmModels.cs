/*
 * Classification and extraction models that run one deployment of a Microsoft Foundry project
 * through the OpenAI chat API. Each model extracts plain text from the document locally, builds a
 * system prompt and a user prompt, and asks for a strict JSON-schema reply. It then hands each
 * top-level property of the reply to JTokenSuggestionAdapter to produce suggestions. Every request
 * builds a new ChatClient with a newly requested token from the owning MicrosoftFoundryService.
 * The public methods block on the async call, and a missed precondition (no examples or terms, or
 * failed text extraction) yields an empty suggestion list.
 */
using System.Linq;
using System.Threading.Tasks;
using Azure;
using OpenAI;
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using Fenleno.DocumentAi.SuggestionAdapter;
using Fenleno.DocumentAi.TextExtractor;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Models
{
    public class MicrosoftFoundryLlmClassifierModel : ClassifierModel
    {
        /// <summary>
        /// Each model instance gets its own default text extractor, which reads the document and,
        /// for classification, every example.
        /// </summary>
        protected readonly TextExtractionService TextExtractionService = TextExtractionServiceFactory.CreateDefault();
        protected readonly MicrosoftFoundryService Service;

        public sealed override string ModelId { get; set; }
        public override string ServiceKey => "MicrosoftFoundryService";

        /// <summary>
        /// Advertises whatever formats the text extractor reports, or none when it reports nothing.
        /// </summary>
        public override string[] SupportedFileExtensions => TextExtractionService?.SupportedFormats()?.ToArray() ?? Array.Empty<string>();

        public override string[] DocumentTypes { get; set; }

        public MicrosoftFoundryLlmClassifierModel(string modelId, MicrosoftFoundryService service)
        {
            ModelId = modelId;
            Service = service;
        }

        /// <summary>
        /// Leaves ModelId and Service unset, so an instance made this way cannot build a chat
        /// client.
        /// </summary>
        protected MicrosoftFoundryLlmClassifierModel() : base() { }


        public override IEnumerable<AiSuggestion> ClassifyDocument(
            AiDocument document,
            string systemInstructions = null!,
            IEnumerable<AiDocument> examples = null!)
        {
            var suggestions = new List<AiSuggestion>();

            // Blocks the calling thread until the reply arrives. Exceptions from the token call or
            // the chat call propagate to the caller.
            var response = CallChatCompletionAsync(document, systemInstructions, examples)
                .GetAwaiter()
                .GetResult();

            // A null response means CallChatCompletionAsync skipped the request.
            if (response?.Content == null || response.Content.Count == 0)
            {
                Logger.Warn("Classify document returned no content for document {DocumentName}", document.FileName);
                return suggestions;
            }

            var jsonResponse = MicrosoftFoundryHelper.BuildJsonResponseDict(response);
            var suggestionAdapter = new JTokenSuggestionAdapter(this);
            foreach (var kvp in jsonResponse)
            {
                // Every top-level property is parsed under the fixed field name "__CLASS__", so
                // the property names in the reply are not used.
                var parsedSuggestions = suggestionAdapter.ParseSuggestion(kvp.Value, fieldName: "__CLASS__");
                suggestions.AddRange(parsedSuggestions);
            }

            return suggestions;
        }

        private static NLog.ILogger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

        private async Task<ChatCompletion?> CallChatCompletionAsync(
            AiDocument document,
            string systemInstructions = "",
            IEnumerable<AiDocument>? examples = null)
        {
            var examplesList = examples?.ToList();
            // Examples are required because they supply both the label set for the schema and the
            // sample documents in the prompt.
            if (examplesList == null || examplesList.Count == 0)
            {
                Logger.Warn("No example documents provided for classification of document {DocumentName}. Skipping classification.", document.FileName);

                return null;
            }

            // The document's OCR languages are also used for the examples below.
            var ocrLanguages = document.OcrLanguages?.ToList();

            // Extract text from the document
            if (!TextExtractionService.TryExtractText(document.FileContent, document.FileExtension, out string extractedText, document.FilePages, ocrLanguages))
            {
                Logger.Warn("Failed to extract text from document {DocumentName}. Skipping classification.", document.FileName);
                return null;
            }

            foreach (var example in examplesList)
            {
                // An example whose text cannot be extracted is left out of the prompt without a
                // log entry. It still counts toward the schema, because BuildJsonSchemaClassify
                // receives the full examplesList.
                if (TextExtractionService.TryExtractText(example.FileContent, example.FileExtension, out string extractedExampleText, example.FilePages, ocrLanguages))
                {
                    // Append example text to system instructions for classification
                    systemInstructions += $"\n\nExample Document Content:\n{extractedExampleText}\nClass Label: {example.ClassLabel}";
                }
            }

            // Build the classification prompt
            var userPrompt = $"Classify the following document content:\n\n{extractedText}";

            var termSchema = AiInputTermSchemaBuilder.BuildJsonSchemaClassify(examplesList);

            // Build client with fresh token
            var client = GetChatClientWithFreshToken();

            var options = new ChatCompletionOptions();
            // Strict mode asks the service for JSON that matches the schema exactly. The format
            // name is only a label sent with the schema.
            options.ResponseFormat = OpenAI.Chat.ChatResponseFormat.CreateJsonSchemaFormat(
                jsonSchemaFormatName: "event_extraction",
                jsonSchema: BinaryData.FromString(termSchema),
                jsonSchemaFormatDescription: null,
                jsonSchemaIsStrict: true);


            var chatCompletionResult = await client.CompleteChatAsync([
                new SystemChatMessage(systemInstructions),
                new UserChatMessage(userPrompt)],
                options);

            // Value is the completion itself. Request errors surface as exceptions from the await,
            // not as a null here.
            return chatCompletionResult.Value;
        }

        private ChatClient GetChatClientWithFreshToken()
        {
            // A token is requested for every client, so the model keeps no token between requests.
            var token = Service.GetAccessToken();
            var credential = new AzureKeyCredential(token);
            var options = new OpenAIClientOptions { Endpoint = Service.GetInferenceEndpoint() };
            // ModelId is passed as the model for chat requests made on this client.
            return new ChatClient(ModelId, credential, options);
        }
    }

    public class MicrosoftFoundryLlmExtractionModel : ExtractionModel
    {
        protected readonly TextExtractionService TextExtractionService = TextExtractionServiceFactory.CreateDefault();
        protected readonly MicrosoftFoundryService Service;

        public override string ModelId { get; }
        public override string ServiceKey => "MicrosoftFoundryService";
        /// <summary>
        /// OutputTerms and DocumentTypes are empty. What gets extracted is set per call by
        /// aiInputTerms, which CallChatCompletionAsync requires.
        /// </summary>
        public override AiModelTermSource[] SupportedPropertySources => [AiModelTermSource.FromOutputTerms];
        public override string[] OutputTerms { get; } = [];

        public override string[] DocumentTypes => [];

        public override string[] SupportedFileExtensions => TextExtractionService?.SupportedFormats()?.ToArray() ?? Array.Empty<string>();

        public MicrosoftFoundryLlmExtractionModel(string modelId, MicrosoftFoundryService service)
        {
            ModelId = modelId;
            Service = service;
        }

        protected MicrosoftFoundryLlmExtractionModel() : base() { }

        private static NLog.ILogger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

        public override IEnumerable<AiSuggestion> ExtractDocumentMetadata(
            AiDocument document,
            IEnumerable<AiInputTerm>? aiInputTerms = null,
                    string systemInstructions = "")
        {
            var suggestions = new List<AiSuggestion>();

            // Blocks like ClassifyDocument. A null reply means there were no terms or text
            // extraction failed.
            var response = CallChatCompletionAsync(document, aiInputTerms, systemInstructions)
                .GetAwaiter()
                .GetResult();

            if (response?.Content == null || response.Content.Count == 0)
            {
                Logger.Warn("No chat completion response received");
                return suggestions;
            }

            var jsonResponse = MicrosoftFoundryHelper.BuildJsonResponseDict(response);
            var suggestionAdapter = new JTokenSuggestionAdapter(this);
            foreach (var kvp in jsonResponse)
            {
                // Extract field name from the kvp.Key
                var parsedSuggestions = suggestionAdapter.ParseSuggestion(kvp.Value, fieldName: kvp.Key);
                suggestions.AddRange(parsedSuggestions);
            }

            return suggestions;

        }

        /// <summary>
        /// Public, so callers can also get the raw completion instead of parsed suggestions.
        /// </summary>
        public async Task<ChatCompletion?> CallChatCompletionAsync(
            AiDocument document,
            IEnumerable<AiInputTerm>? inputTerms = null,
            string systemInstructions = "")
        {
            // Check if we have input terms to extract
            var inputTermsList = inputTerms?.ToList();
            // With no terms there is nothing to put in the schema, so no request is sent.
            if (inputTermsList == null || !inputTermsList.Any())
            {
                Logger.Warn("No input terms provided for extraction of document {DocumentId} with model {AiModel}", document.FileName, ModelId);
                return null;
            }

            // Extract text from the document
            if (!TextExtractionService.TryExtractText(document.FileContent, document.FileExtension, out string extractedText, document.FilePages, document.OcrLanguages))
            {
                Logger.Warn("Text extraction failed for document {DocumentId} with model {AiModel}", document.FileName, ModelId);
                return null;
            }

            // Build the extraction prompt with specified terms
            var userPrompt = $"Extract the following fields from the document:\n{string.Join(", ", inputTermsList)}\n\nDocument content:\n{extractedText}";

            var termSchema = AiInputTermSchemaBuilder.BuildJsonSchemaExtract(inputTermsList);

            // Build client with fresh token
            var client = GetChatClientWithFreshToken();

            var options = new ChatCompletionOptions();
            // Same strict schema reply format as classification, built here from the extraction
            // schema.
            options.ResponseFormat = OpenAI.Chat.ChatResponseFormat.CreateJsonSchemaFormat(
                jsonSchemaFormatName: "event_extraction",
                jsonSchema: BinaryData.FromString(termSchema),
                jsonSchemaFormatDescription: null,
                jsonSchemaIsStrict: true);

            var chatCompletionResult = await client.CompleteChatAsync([
                new SystemChatMessage(systemInstructions),
                new UserChatMessage(userPrompt)],
                options);

            return chatCompletionResult.Value;
        }

        private ChatClient GetChatClientWithFreshToken()
        {
            // A new token and client are made for each call, as in the classifier.
            var token = Service.GetAccessToken();
            var credential = new AzureKeyCredential(token);
            var options = new OpenAIClientOptions { Endpoint = Service.GetInferenceEndpoint() };
            return new ChatClient(ModelId, credential, options);
        }

    }
}
