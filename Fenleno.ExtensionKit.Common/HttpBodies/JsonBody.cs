/*
 * Builds a JSON request body from a template and variables, and exposes the finished text as Text.
 * The constructor passes the inputs to the base HttpBody's ConstructBody. The overrides give that
 * base class JSON operations: a JObject is the document, a JArray is an array whose first element
 * is its template, and a JProperty with a string value is a property whose value can be replaced.
 * The constructor then parses the result again, runs CollapseNulls over it, and serializes it
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.HttpBodies
{
    public class JsonBody : HttpBody<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, JsonHttpBodyArrayParameter>
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public string Text { get; }

        public JsonBody(
            string bodyTemplate,
            IEnumerable<JsonHttpBodyVariable> variables,
            bool removeEmptyElements,
                    Vault vault, MFiles.VAF.Common.ObjVerEx obj = null)
        {
            var jsonString = ConstructBody(bodyTemplate, variables, removeEmptyElements, vault, obj);
            // This runs after ConstructBody, so it works on the fully resolved body.
            // Whitespace-only text is left unchanged.
            NullifyObjects(ref jsonString);
            Log.Debug("Json http body after resolving null objects: {HttpBody}", jsonString);
            Text = jsonString;
        }

        protected override object LoadBodyToObject(string bodyStr)
        {
            if(string.IsNullOrWhiteSpace(bodyStr))
                return null;
            // DateParseHandling.None keeps date-like strings as strings, so ToString writes them
            // back unchanged instead of reformatting them as dates. JObject.Load throws if the
            // root is not an object, for example "[1,2]".
            var json = new JsonTextReader(new StringReader(bodyStr)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(json);
        }

        protected override string ObjectToString(object obj)
        {
            if(obj == null)
                return null;
            return obj.ToString();
        }

        protected override IEnumerable<object> GetVariableParents(JsonHttpBodyVariable variable, object obj)
        {
            // There are two empty outcomes: no array path gives an empty sequence, while a
            // non-JObject input or a null token set gives null.
            if(variable?.ArrayValue?.JsonPathExpression == null)
                return Enumerable.Empty<object>();
            var objs = obj as JObject;
            if (objs == null)
                return null;
            var jTokens = objs.SelectTokens(variable.ArrayValue.JsonPathExpression);
            if(jTokens == null)
                return null;
            // Only matches that are arrays are kept. For example, "$.items" gives nothing when
            // items is an object.
            return jTokens.Where(p => p?.Type == JTokenType.Array).Cast<JArray>();
        }

        protected override bool ArrayHasChildren(object array)
        {
            var arr = array as JArray;
            return arr != null && arr.HasValues;
        }

        protected override object GetFirstArrayElement(object array)
        {
            return (array as JArray)?.First;
        }

        protected override void RemoveTemplateFromArray(object array)
        {
            var arr = array as JArray;
            // Index 0 is the template element, and it is removed only when present, so an empty
            // array stays as it is.
            if(arr != null && arr.HasValues)
                arr.RemoveAt(0);
        }

        protected override void AppendArray(object array, object element)
        {
            (array as JArray)?.Add(element);
        }

        protected override bool IsObject(object obj)
        {
            return obj is JObject;
        }

        protected override object Clone(object obj)
        {
            var token = obj as JToken;
            // DeepClone copies the whole subtree, so filling in a clone never changes the
            // template.
            return token?.DeepClone();
        }

        protected override IEnumerable<object> GetAllObjectProperties(object obj)
        {
            var token = obj as JToken;
            if (token == null)
                return null;
            // Only string-valued properties are returned, so numbers, booleans and nested objects
            // are never offered for substitution.
            return token.GetAllTokenProperties()?.Where(prop => prop?.Value?.Type == JTokenType.String);
        }

        protected override void SetPropValue(object property, object value)
        {
            var prop = property as JProperty;
            if (prop != null)
            {
                // The CLR type of value decides the JSON type. An int 5 is written unquoted, and
                // null becomes JSON null.
                prop.Value = new JValue(value);
            }
        }

        protected override object GetPropValue(object prop)
        {
            return (prop as JProperty)?.Value;
        }

        private static void NullifyObjects(ref string jsonStr)
        {
            if(string.IsNullOrWhiteSpace(jsonStr))
                return;
            using (var json = new JsonTextReader(new StringReader(jsonStr)) { DateParseHandling = DateParseHandling.None })
            {
                var parsed = JObject.Load(json);
                if(parsed == null)
                    return;
                parsed.CollapseNulls();

                // JToken.ToString writes indented JSON, so Text is indented whatever the
                // template's layout.
                jsonStr = parsed.ToString();
            }
        }

        protected override string RemoveEmptyElements(string bodyStr)
        {
            // bodyStr must hold a JSON object. An empty string makes JObject.Load throw, because
            // there is no whitespace check here as in LoadBodyToObject.
            var jsonObj = JObject.Load(new JsonTextReader(new StringReader(bodyStr)) { DateParseHandling = DateParseHandling.None });
            jsonObj.RemoveEmptyOrNullParams();
            return jsonObj.ToString();
        }
    }
}
