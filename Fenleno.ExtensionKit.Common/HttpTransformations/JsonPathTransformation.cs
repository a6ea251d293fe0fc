/*
 * Runs a JSONPath expression over a JSON response and returns each matching token as a string.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.Common.HttpTransformations
{
    public class JsonPathTransformation : IHttpResponseTransformation
    {
        public string JsonPathExpression { get; set; }

        public JsonPathTransformation(string jsonPath)
        {
            JsonPathExpression = jsonPath;
        }

        public IEnumerable<string> Transform(string response)
        {
            using var textReader = new StringReader(response);
            using var jsonReader = new JsonTextReader(textReader);

            // Date-like strings then stay as they were written and are not turned into dates and
            // reformatted.
            jsonReader.DateParseHandling = DateParseHandling.None;

            var token = JToken.Load(jsonReader);
            // String values come back without quotes, and objects and arrays come back as JSON
            // text. No match gives an empty sequence.
            return token?.SelectTokens(JsonPathExpression)?.Select(t => t?.ToString()) ?? [];
        }
    }
}
