/*
 * Sends one chat-completions request to an OpenAI-compatible inference endpoint and turns the JSON
 * reply into a field dictionary plus a token count. CallChatCompletions builds the request from
 * the given messages and a JSON schema, then posts it with a bearer token. It reads the first
 * choice's message content as a JSON object whose top-level keys become Fields. HTTP failures and
 * reply-parsing failures are logged and returned to the caller as null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    internal class FoundryApiMessage
    {
        public string Role { get; set; }
        public string Content { get; set; }
    }

    internal class FoundryApiResult
    {
        /// <summary>
        /// Top-level keys of the model's JSON reply mapped to their raw values; empty when the
        /// reply had no content.
        /// </summary>
        public Dictionary<string, JToken> Fields { get; set; }
        /// <summary>
        /// Taken from usage.total_tokens, or 0 when the reply omits it.
        /// </summary>
        public int TotalTokens { get; set; }
    }

    internal static class FoundryHttpApiClient
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Calls the Foundry V1 OpenAI-compatible chat completions endpoint with a strict JSON schema response format.
        /// Returns the parsed response fields and total token count, or <c>null</c> on error.
        /// </summary>
        internal static FoundryApiResult CallChatCompletions(
            Uri inferenceEndpoint,
            string accessToken,
            string modelId,
            IEnumerable<FoundryApiMessage> messages,
            string jsonSchemaContent)
        {
            // Resolution follows Uri rules, so the base path must end in a slash to be kept: a
            // base ending in /v1/ gives /v1/chat/completions, while one ending in /v1 gives
            // /chat/completions.
            string url = new Uri(inferenceEndpoint, "chat/completions").ToString();

            var messagesArray = new JArray();
            foreach (var msg in messages)
            {
                messagesArray.Add(new JObject
                {
                    ["role"] = msg.Role,
                    ["content"] = msg.Content
                });
            }

            // A strict json_schema response format asks the service to make the reply match the
            // schema exactly. The schema string is parsed here, outside both try blocks, so schema
            // text that is not valid JSON throws to the caller instead of yielding null.
            var requestBody = new JObject
            {
                ["model"] = modelId,
                ["messages"] = messagesArray,
                ["response_format"] = new JObject
                {
                    ["type"] = "json_schema",
                    ["json_schema"] = new JObject
                    {
                        ["name"] = "event_extraction",
                        ["strict"] = true,
                        ["schema"] = JObject.Parse(jsonSchemaContent)
                    }
                }
            };

            string responseContent;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Encoding = System.Text.Encoding.UTF8;

                // Only WebException is caught, which covers connection failures and non-success
                // HTTP status codes; the client is disposed before null is returned.
                try
                {
                    responseContent = client.UploadString(url, "POST", requestBody.ToString(Formatting.None));
                }
                catch (WebException ex)
                {
                    Logger.Error(ex,
                        "HTTP error calling Foundry chat completions at {Endpoint}.",
                        url);
                    return null;
                }
            }

            try
            {
                var root = JObject.Parse(responseContent);
                // The null-conditional steps make a reply without choices, message or content
                // yield null, which leads to an empty Fields dictionary rather than an error.
                string rawContent = root["choices"]?[0]?["message"]?["content"]?.ToString();
                int totalTokens = root["usage"]?["total_tokens"]?.Value<int>() ?? 0;

                // Content that is the JSON literal null deserializes to null and is replaced by an
                // empty dictionary; content that is not a JSON object throws and is caught below.
                var fields = string.IsNullOrEmpty(rawContent)
                    ? new Dictionary<string, JToken>()
                    : JsonConvert.DeserializeObject<Dictionary<string, JToken>>(rawContent)
                      ?? new Dictionary<string, JToken>();

                return new FoundryApiResult { Fields = fields, TotalTokens = totalTokens };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to parse Foundry chat completions response.");
                return null;
            }
        }
    }
}
