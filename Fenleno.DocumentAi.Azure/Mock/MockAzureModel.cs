/*
 * Implements AzurePrebuiltModel with fixed capabilities and answers analysis locally from
 * MockAnalyzeResult. AnalyzeDocumentAsync wraps that result in an already completed
 * MockAnalyzeResultOperation and remembers the input document. GetAnalyzeDocumentPdfAsync then
 * returns that document's bytes, so it must follow an analysis call on the same instance. Output
 * terms are built from MockAzureModelTerms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.AI.DocumentIntelligence;
using Fenleno.DocumentAi.Azure.Models;

namespace Fenleno.DocumentAi.Azure.Mock
{
	public class MockAzureModel : AzurePrebuiltModel
	{
		/// <summary>
		/// State shared between the two overrides below, overwritten on each analysis, so one
		/// instance only keeps the last document.
		/// </summary>
		private AiDocument MockDocument;

		public override string ModelId { get; }

		/// <summary>
		/// Recomputed on every read from the term list and the suffix dictionary.
		/// </summary>
		public override string[] OutputTerms => CreateOutputTerms(MockAzureModelTerms.Terms, MockAzureModelTerms.SubtermsDict);

		public override string[] DocumentTypes => Array.Empty<string>();

		public override List<AnalyzeOutputOption> SupportedOutputOptions { get; } = new List<AnalyzeOutputOption>();

		public override List<DocumentAnalysisFeature> SupportedFeatures { get; } = new List<DocumentAnalysisFeature>() { DocumentAnalysisFeature.KeyValuePairs, DocumentAnalysisFeature.QueryFields };

		public override AiModelTermSource[] SupportedPropertySources { get; } = { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromInputTerms, AiModelTermSource.FromOutputTerms };

		public override string[] SupportedFileExtensions { get; } = { "pdf" };

		/// <summary>
		/// Null arguments keep the defaults above, which are three term sources and no output
		/// options; a supplied array replaces the default, and the output options are copied into a
		/// new List.
		/// </summary>
		public MockAzureModel(string modelId, AiModelTermSource[] supportedPropertySources = null, AnalyzeOutputOption[] supportedOutputOptions = null)
		{
			ModelId = modelId;
			if (supportedPropertySources is not null)
			{
				SupportedPropertySources = supportedPropertySources;
			}

			if (supportedOutputOptions is not null)
			{
				SupportedOutputOptions = supportedOutputOptions.ToList();
			}
		}

		protected override Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(AiDocument aiDocument, IEnumerable<AiInputTerm> aiInputTerms = null)
		{
			var operation = new MockAnalyzeResultOperation(MockAnalyzeResult.CreateAnalyzeResult(aiInputTerms));
			MockDocument = aiDocument;
			return Task.FromResult<Operation<AnalyzeResult>>(operation);
		}

		/// <summary>
		/// Yields null before any analysis and afterwards the FileContent of the last document
		/// analyzed.
		/// </summary>
		protected override Task<byte[]> GetAnalyzeDocumentPdfAsync(string operationId)
		{
			if (MockDocument is not null)
			{
				return Task.FromResult(MockDocument.FileContent);
			}
			return Task.FromResult<byte[]>(null);
		}
	}
}
