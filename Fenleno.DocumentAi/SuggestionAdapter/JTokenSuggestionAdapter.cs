/*
 * Partial JSON-token suggestion adapter bound to an AI model, with one static logger shared by
 * every instance.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System;
using Fenleno.DocumentAi.Constants;

namespace Fenleno.DocumentAi.SuggestionAdapter
{
    public partial class JTokenSuggestionAdapter : ISuggestionAdapter<JToken>
    {
        public IAiModel AiModel { get; set; }
        public JTokenSuggestionAdapter(IAiModel aiModel)
        {
            // A null model is rejected here, though the public setter can still replace it later.
            AiModel = aiModel ?? throw new ArgumentNullException(nameof(aiModel), "AI model cannot be null.");
        }

        protected static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }
}
