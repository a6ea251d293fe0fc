/*
 * Parses a JSON response body and returns the string form of every token matched by the stored
 * JSON path expression. A document with no matches yields an empty sequence.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Transformations
{
    public class JsonPathTransformation : Fenleno.ExtensionKit.Modules.HttpIntegration.Transformations.IHttpResponseTransformation
    {
        private string _jsonPathExpression;

        // Store the JSON path expression.
        public string JsonPathExpression
        {
            get { return _jsonPathExpression; }
            set { _jsonPathExpression = value; }
        }
        public JsonPathTransformation(string jsonPath)
        {
            this.JsonPathExpression = jsonPath;
        }

        public IEnumerable<string> Transform(string jsonResponse)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(jsonResponse)))
            {
                // With date parsing off, date-like strings stay as plain strings, so matched
                // values come back exactly as written in the response.
                reader.DateParseHandling = DateParseHandling.None;
                // Load the JSON token from the reader.
                JToken jsonToken = JToken.Load(reader);
                // The SelectTokens() method works great on JSON documents.
                IEnumerable<JToken> tokens = jsonToken?.SelectTokens(JsonPathExpression);
                // The selection runs lazily when the result is enumerated; this works after the
                // reader is disposed because the tree is already fully loaded.
                return tokens?.Select(t => t?.ToString()) ?? Array.Empty<string>();
            }
        }
    }
}
