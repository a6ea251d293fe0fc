/*
 * Test doubles for the Foundry models that make no service calls. The classifier ranks the labels
 * of the supplied examples by falling confidence. The extraction model echoes its inputs as
 * diagnostic suggestions and adds fields from a canned invoice response, parsed by the same
 * JTokenSuggestionAdapter the real extraction model uses.
 */
using System.Linq;
using System.Collections.Generic;
using Fenleno.DocumentAi.Mock;
using Fenleno.DocumentAi.MicrosoftFoundry.Models;
using Fenleno.DocumentAi.SuggestionAdapter;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Mock
{
    public class MockMicrosoftFoundryClassifierModel : MicrosoftFoundryLlmClassifierModel
    {
        /// <summary>
        /// Passes no service, because ClassifyDocument below never uses one.
        /// </summary>
        public MockMicrosoftFoundryClassifierModel(string modelId) : base(modelId, null!)
        { }

        public override IEnumerable<AiSuggestion> ClassifyDocument(AiDocument document, string systemInstructions = null!, IEnumerable<AiDocument> examples = null!)
        {
            var suggestions = new List<AiSuggestion>();

            var examplesList = examples?.ToList() ?? new List<AiDocument>();

            if (!examplesList.Any())
            {
                // With no examples, a single suggestion carries the mock class name at full
                // confidence.
                suggestions.Add(AiSuggestion.Create(MockConstants.ClassName, 1.0, suggestionName: "__CLASS__"));
            }
            else
            {
                float confidence = 1.0f;
                // Confidence steps down evenly in example order. With 4 examples the labels get
                // 1.0, 0.75, 0.5 and 0.25, so the last label stays above zero.
                float confidenceDecrement = 1.0f / examplesList.Count;
                foreach (var example in examplesList)
                {

                    suggestions.Add(AiSuggestion.Create(example.ClassLabel, confidence, suggestionName: "__CLASS__"));
                    confidence -= confidenceDecrement;
                }
            }

            return suggestions;
        }
    }


    public class MockMicrosoftFoundryExtractionLlmModel : MicrosoftFoundryLlmExtractionModel
    {
        public override string ModelId { get; }

        /// <summary>
        /// Uses the protected base constructor, so Service stays unset.
        /// </summary>
        public MockMicrosoftFoundryExtractionLlmModel(string modelId)
        {
            ModelId = modelId;
        }

        public override IEnumerable<AiSuggestion> ExtractDocumentMetadata(AiDocument document,
            IEnumerable<AiInputTerm>? aiInputTerms = null,
                    string systemInstructions = "")
        {
            var suggestions = new List<AiSuggestion>();

            // Runs real text extraction on the document so tests can see both the text and whether
            // extraction succeeded.
            var extractionSuccess = TextExtractionService.TryExtractText(document.FileContent, document.FileExtension, out string simulatedBytesSpan);
            // aiInputTerms is passed as-is, even when null.
            var termSchema = AiInputTermSchemaBuilder.BuildJsonSchemaExtract(aiInputTerms!);

            // These four suggestions echo the inputs under test labels, ahead of the parsed
            // fields.
            suggestions.Add(AiSuggestion.Create(systemInstructions, 1.0, MockConstants.TestSystemInstructionsLabel));
            suggestions.Add(AiSuggestion.Create(simulatedBytesSpan, 1.0, MockConstants.TestExtractedTextLabel));
            suggestions.Add(AiSuggestion.Create(extractionSuccess, 1.0, MockConstants.TestExtractedTextSuccessLabel));
            suggestions.Add(AiSuggestion.Create(termSchema, 1.0, MockConstants.TestJsonSchema));

            var testJson = MockMicrosoftFoundryLlmResponse.TestInvoice;
            // Add additional suggestions based on input terms
            foreach (var inputTerm in aiInputTerms ?? Enumerable.Empty<AiInputTerm>())
            {
                // A label is added, with itself as its value, only if the canned response lacks
                // it, no earlier suggestion has that name, and it contains neither the list marker
                // nor the items marker. As a result, every plain requested term shows up in the
                // output.
                if (!testJson.ContainsKey(inputTerm.Label) && suggestions.All(t => t.SuggestionName != inputTerm.Label) &&
                    !inputTerm.Label.Contains(MockConstants.ListLabel) && !inputTerm.Label.Contains(MockConstants.ItemsLabel))
                {
                    testJson.Add(inputTerm.Label, inputTerm.Label);
                }
            }

            var suggestionAdapter = new JTokenSuggestionAdapter(this);
            foreach (var kvp in testJson)
            {
                // Each key becomes the field name for the suggestions parsed from its value.
                var parsedSuggestions = suggestionAdapter.ParseSuggestion(kvp.Value, kvp.Key);
                suggestions.AddRange(parsedSuggestions);
            }

            return suggestions;

        }
    }
}
