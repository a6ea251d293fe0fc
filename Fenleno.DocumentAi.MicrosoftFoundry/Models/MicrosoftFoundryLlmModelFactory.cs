/*
 * Builds the model object for an action type, tied to the given service and deployment name; the
 * Foundry service calls it for each deployment, once for each of its two action types.
 */
using OpenAI.Chat;
using System;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Models
{
    /// <summary>
    /// Holds no state; every call returns a new model instance.
    /// </summary>
    public static class MicrosoftFoundryLlmModelFactory
    {
        /// <summary>
        /// Only Extraction and Classification are supported; any other action type throws.
        /// </summary>
        public static IAiModel CreateModel(AiActionType actionType, string modelId, MicrosoftFoundryService service) => actionType switch
        {
            AiActionType.Extract => new MicrosoftFoundryLlmExtractionModel(modelId, service),
            AiActionType.Classify => new MicrosoftFoundryLlmClassifierModel(modelId, service),
            _ => throw new ArgumentException($"Unsupported action type: {actionType}")
        };
    }
}
