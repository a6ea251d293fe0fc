using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Fenleno.DocumentAi.Constants;

namespace Fenleno.DocumentAi.SuggestionAdapter
{
    // ParseSuggestion, which the Foundry models call on each field of a chat reply.
    public partial class JTokenSuggestionAdapter
    {
        /// <summary>
        /// Turns one JSON value of a model reply into flat suggestions, labelled the way the Azure
        /// adapter labels them: arrays get the "__LIST__" prefix once and recurse; objects give
        /// their values under the object's label and again under "label.key". A chat reply carries
        /// no confidence, so every suggestion has 1.0. Null values give none.
        /// </summary>
        public IEnumerable<AiSuggestion> ParseSuggestion(JToken token, string fieldName = null, bool dictionaryKey = false)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return Array.Empty<AiSuggestion>();
            }

            var label = fieldName ?? token.Path;
            const double confidence = 1.0;

            switch (token.Type)
            {
                case JTokenType.Array:
                    var listLabel = label.StartsWith(TermsConstants.ListPrefix) ? label : TermsConstants.ListPrefix + label;
                    return token.Children().SelectMany(t => ParseSuggestion(t, listLabel)).ToList();
                case JTokenType.Object:
                    var properties = ((JObject)token).Properties().ToList();
                    var suggestions = properties.SelectMany(p => ParseSuggestion(p.Value, label, true)).ToList();
                    suggestions.AddRange(properties.SelectMany(p => ParseSuggestion(p.Value, $"{label}.{p.Name}")));
                    return suggestions;
                case JTokenType.Integer:
                    return new[] { AiSuggestion.Create(token.Value<long>(), confidence, label) };
                case JTokenType.Float:
                    return new[] { AiSuggestion.Create(token.Value<double>(), confidence, label) };
                case JTokenType.Boolean:
                    return new[] { AiSuggestion.Create(token.Value<bool>(), confidence, label) };
                case JTokenType.Date:
                    return new[] { AiSuggestion.Create(token.Value<DateTime>(), confidence, label) };
                case JTokenType.TimeSpan:
                    return new[] { AiSuggestion.Create(token.Value<TimeSpan>(), confidence, label) };
                case JTokenType.String:
                case JTokenType.Guid:
                case JTokenType.Uri:
                    return new[] { AiSuggestion.Create(token.Value<string>(), confidence, label) };
                default:
                    Logger.Warn("Unsupported JSON token type {Type} for {Label}", token.Type, label);
                    return Array.Empty<AiSuggestion>();
            }
        }
    }
}
