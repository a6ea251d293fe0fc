/*
 * Supplies the mock Document Intelligence service's fixed model catalogue: InitializeModels builds
 * a list of prebuilt extraction models and a list of custom classifiers and returns them keyed by
 * action type.
 */
using System.Collections.Generic;
using Azure.AI.DocumentIntelligence;

namespace Fenleno.DocumentAi.Azure.Mock
{
	public class MockAzureDocumentIntelligenceService : AzureDocumentIntelligenceService
	{
		public override string ServiceName => "Mock Azure Document Intelligence";

		/// <summary>
		/// Sealed so subclasses cannot swap the model set; the extraction list holds the five prebuilt
		/// ids and the classify list holds the two custom classifiers.
		/// </summary>
		protected sealed override Dictionary<AiActionType, List<IAiModel>> InitializeModels()
		{
			// Only prebuilt-read passes null property sources, so it keeps MockAzureModel's
			// default of all three term sources, and it alone supports PDF output; the other four
			// keep an empty output-option list.
			var prebuiltModels = new List<IAiModel>
			{
				new MockAzureModel("prebuilt-read", null, new[] { AnalyzeOutputOption.Pdf }),
				new MockAzureModel("prebuilt-layout", new[] { AiModelTermSource.FromOutputTerms, AiModelTermSource.FromInputTerms }),
				new MockAzureModel("prebuilt-invoice", new[] { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromOutputTerms}),
				new MockAzureModel("prebuilt-receipt", new[] { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromOutputTerms }),
				new MockAzureModel("prebuilt-contract", new[] { AiModelTermSource.FromPrebuiltTerms, AiModelTermSource.FromOutputTerms })
			};
			var customClassifierModels = new List<IAiModel>()
			{
				new MockAzureClassifierModel ("custom-classifier-1"),
				new MockAzureClassifierModel ("custom-classifier-2")
			};

			// Any action type other than Extract and Classify has no key in the returned
			// dictionary.
			return new Dictionary<AiActionType, List<IAiModel>>
			{
				{ AiActionType.Extract, prebuiltModels },
				{ AiActionType.Classify, customClassifierModels }
			};
		}
	}
}
