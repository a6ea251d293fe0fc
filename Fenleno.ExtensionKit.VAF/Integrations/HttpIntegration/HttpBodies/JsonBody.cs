/*
 * Builds a JSON HTTP request body from a template and variables for an M-Files object, then stores
 * the serialised result in Text. The constructor hands everything to the inherited ConstructBody,
 * then reparses that text in NullifyObjects, which runs CollapseNulls over the tree and writes it
 * back. The overrides give the base class JSON operations: parsing into a JObject, finding array
 * tokens by JSONPath, treating the first array element as a template, deep-cloning, and reading or
 * replacing string-valued properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Integrations.HttpIntegration.HttpBodies
{
    public class JsonBody : HttpBody<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, JsonHttpBodyArrayParameter>
    {
        private readonly string _text;

        public string Text => _text;

        public JsonBody(
            ObjVerEx obj,
            string bodyTemplate,
            IEnumerable<JsonHttpBodyVariable> variables)
        {
            // ConstructBody returns text here, and NullifyObjects must run afterwards because it
            // reparses that text; a result whose root is not a JSON object makes JObject.Load
            // throw.
            var constructedBody = ConstructBody(obj, bodyTemplate, variables);
            NullifyObjects(ref constructedBody);
            Log.Verbose("Json http body after resolving null objects: {HttpBody}", constructedBody);
            _text = constructedBody;
        }

        #region Overrides of HttpBody

        protected override object LoadBodyToObject(string bodyStr)
        {
            if (string.IsNullOrWhiteSpace(bodyStr))
                return null;

            // DateParseHandling.None keeps date-like strings as plain strings, so they are written
            // back as in the template instead of being reformatted as DateTime values.
            var jsonReader = new JsonTextReader(new StringReader(bodyStr))
                {DateParseHandling = DateParseHandling.None};
            return JObject.Load(jsonReader);
        }

        protected override string ObjectToString(object obj)
        {
            if (obj == null) return null;

            // JToken.ToString produces indented JSON, so the text is pretty-printed rather than
            // keeping the template's spacing.
            return obj.ToString();
        }

        protected override IEnumerable<object> GetVariableParents(JsonHttpBodyVariable variable, object obj)
        {
            if (variable != null &&
                variable.ArrayValue?.JsonPathExpression != null && obj is JObject rootObj)
            {
                // Matches that are not arrays are dropped; for example "$.items" matching an
                // object yields an empty sequence, not null.
                var arrayTokens = rootObj.SelectTokens(variable.ArrayValue.JsonPathExpression);

                return arrayTokens?.Where(p => p != null && p.Type == JTokenType.Array).Cast<JArray>();
            }

            return null;
        }

        protected override bool ArrayHasChildren(object array) => array is JArray a && a.HasValues;

        protected override object GetFirstArrayElement(object array) => (array as JArray)?.First;

        /// <summary>
        /// Index 0 is the element GetFirstArrayElement returns, so this removes the template; an
        /// empty array is left unchanged.
        /// </summary>
        protected override void RemoveTemplateFromArray(object array)
        {
            if (array is JArray a && a.HasValues)
                a.RemoveAt(0);
        }

        protected override void AppendArray(object array, object element)
        {
            if (array is JArray a)
                a.Add(element);
        }

        protected override bool IsObject(object obj) => obj is JObject;

        protected override object Clone(object obj) => (obj as JToken)?.DeepClone();

        /// <summary>
        /// Only properties whose value is a string are returned, so substitution targets the
        /// quoted placeholders and skips numbers, nested objects and arrays.
        /// </summary>
        protected override IEnumerable<object> GetAllObjectProperties(object obj) =>
            (obj as JToken)?.GetAllTokenProperties().Where(prop =>
            {
                if (prop == null) return false;

                return prop.Value?.Type == JTokenType.String;
            });

        protected override void SetPropValue(object property, object value)
        {
            // JValue takes its JSON type from the value, so replacing a string placeholder with
            // the integer 5 writes the number 5 without quotes.
            if (property is JProperty p)
                p.Value = new JValue(value);
        }

        protected override object GetPropValue(object prop) => (prop as JProperty)?.Value;

        #endregion

        private void NullifyObjects(ref string jsonStr)
        {
            if (string.IsNullOrWhiteSpace(jsonStr)) return;

            using (var jsonReader = new JsonTextReader(new StringReader(jsonStr))
            {
                DateParseHandling = DateParseHandling.None
            })
            {
                var rootObject = JObject.Load(jsonReader);

                if (rootObject == null) return;

                rootObject.CollapseNulls();

                jsonStr = rootObject?.ToString();
            }
        }
    }
}
