/*
 * Turns the JSON text of a chat completion into a map from top-level property name to JSON value,
 * and falls back to an empty map when there is nothing usable to read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenAI.Chat;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.DocumentAi.MicrosoftFoundry.Models
{
    public static class MicrosoftFoundryHelper
    {
        private static NLog.ILogger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

        public static Dictionary<string, JToken> BuildJsonResponseDict(ChatCompletion chatCompletion)
        {
            if (chatCompletion?.Content == null || chatCompletion.Content.Count == 0)
            {
                Logger.Warn("No chat completion content to build JSON response from");
                return new Dictionary<string, JToken>();
            }

            // Only the first content part is read; any further parts are ignored.
            var jsonResponse = chatCompletion.Content[0].Text;
            try
            {
                // A literal JSON null deserializes to null and is replaced by an empty map. A
                // non-object body such as an array throws JsonSerializationException, which
                // derives from JsonException and is caught below.
                return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(jsonResponse) ?? new Dictionary<string, JToken>();
            }
            catch (JsonException ex)
            {
                Logger.Error(ex, "Failed to deserialize chat completion content to JSON");
                return new Dictionary<string, JToken>();
            }
        }
    }
}
