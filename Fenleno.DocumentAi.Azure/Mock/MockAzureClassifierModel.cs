/*
 * Produces classification suggestions from the result of MockAnalyzeResult.CreateAnalyzeResult,
 * turning its first analyzed document into a single suggestion, or none when there is no document.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenleno.DocumentAi.Azure.Models;

namespace Fenleno.DocumentAi.Azure.Mock
{
	public class MockAzureClassifierModel : AzureCustomClassifier
	{
		public MockAzureClassifierModel(string modelId)
		{
			ModelId = modelId;
		}

		protected override Task<IEnumerable<AiSuggestion>> ClassifyDocumentAsync(AiDocument document)
		{
			var suggestions = new List<AiSuggestion>();
			var results = MockAnalyzeResult.CreateAnalyzeResult();
			// Yields null when the result or its Documents is null, which leads to the empty list
			// below.
			var analyzedDocument = results?.Documents?.FirstOrDefault();

			if (analyzedDocument is null)
			{
				return Task.FromResult<IEnumerable<AiSuggestion>>(suggestions);
			}

			// The suggestion takes its type and confidence from the analyzed document and
			// "__CLASS__" as its third argument.
			suggestions.Add(AiSuggestion.Create(analyzedDocument.DocumentType, analyzedDocument.Confidence, "__CLASS__"));
			return Task.FromResult<IEnumerable<AiSuggestion>>(suggestions);
		}
	}
}
