/*
 * Reuses MicrosoftFoundryService, prefixing its name with "Mock " and supplying mock models in
 * place of the base set.
 */
using System.Collections.Generic;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Mock
{
    public class MockMicrosoftFoundryService : MicrosoftFoundryService
    {
        public override string ServiceName => "Mock " + MicrosoftFoundryConstants.ServiceName;

        /// <summary>
        /// Sealed, so subclasses keep this map: Extract and Classify each get one mock-gpt model,
        /// and other action types have no entry.
        /// </summary>
        protected override sealed Dictionary<AiActionType, List<IAiModel>> InitializeModels()
        {
            return new Dictionary<AiActionType, List<IAiModel>>
            {
                [AiActionType.Extract] = new List<IAiModel>()
                {
                    new MockMicrosoftFoundryExtractionLlmModel("mock-gpt")
                },
                [AiActionType.Classify] = new List<IAiModel>()
                {
                    new MockMicrosoftFoundryClassifierModel("mock-gpt")
                }
            };
        }
    }
}
