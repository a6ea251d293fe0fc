/*
 * Fills a JSON body template for an M-Files object and stores the finished text in Text. The
 * constructor hands the template and variables to the inherited ConstructBody, which works through
 * the overrides below: parse to a JObject, find arrays by JSONPath, copy their first element as a
 * row template, set property values, and turn the result back into text. After ConstructBody
 * returns, NullifyObjects parses the result again and runs CollapseNulls on it. Every parse turns
 * off date parsing, so date-like strings keep their exact text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpBodies
{
    public class JsonBody : HttpBody<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, JsonHttpBodyArrayParameter>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _text;
        
        public string Text => _text;

        public JsonBody(ObjVerEx obj, string bodyTemplate, IEnumerable<JsonHttpBodyVariable> variables, bool removeEmptyElements)
        {
            string tempHttpBody = ConstructBody(obj, bodyTemplate, variables, removeEmptyElements);
            // Runs on the fully built text, after any empty-element removal inside ConstructBody,
            // so it sees the final document.
            NullifyObjects(ref tempHttpBody);
            Logger.Trace("Json http body after resolving null objects: {HttpBody}", tempHttpBody);
            _text = tempHttpBody;
        }

        protected override object LoadBodyToObject(string bodyStr)
        {
            // A blank template yields null instead of a parse exception; any other text must have
            // a JSON object at its root, or JObject.Load throws.
            if (string.IsNullOrWhiteSpace(bodyStr)) return null;
            using (var reader = new JsonTextReader(new StringReader(bodyStr)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JObject.Load(reader);
            }
        }

        protected override string ObjectToString(object obj)
        {
            // JToken.ToString gives indented JSON; null stays null.
            return obj?.ToString();
            
        }

        protected override IEnumerable<object> GetVariableParents(JsonHttpBodyVariable variable, object obj)
        {
            string jsonPathExpression = variable?.ArrayValue?.JsonPathExpression;
            if (jsonPathExpression == null) return null;
            var jobj = obj as JObject;
            if (jobj == null) return null;
            // The JSONPath expression is applied from the root object and may match several
            // tokens.
            var array = jobj.SelectTokens(variable.ArrayValue.JsonPathExpression);
            if (array == null) return null;
            // Only matches that are JSON arrays are kept, so a path that hits a string or an
            // object adds no parent.
            return array.Where(p => p != null && p.Type == JTokenType.Array).Cast<JArray>();
        }

        protected override bool ArrayHasChildren(object array)
        {
            var jArray = array as JArray;
            // True only for an array with at least one element, which the first element needs in
            // order to serve as the template.
            return jArray != null && jArray.HasValues;
        }

        protected override object GetFirstArrayElement(object array)
        {
            var jArray = array as JArray;
            // The first element is the row template; for an empty array this is null.
            return jArray?.First;
        }

        protected override void RemoveTemplateFromArray(object array)
        {
            var jArray = array as JArray;
            if (jArray != null)
            {
                // An empty array is left unchanged instead of failing on RemoveAt(0).
                if (jArray.HasValues)
                {
                    jArray.RemoveAt(0);
                }
            }
        }

        protected override void AppendArray(object array, object element)
        {
            var jArray = array as JArray;
            if (jArray == null) return;
            // Elements go on the end, so rows keep the order in which they are appended.
            jArray.Add(element);
        }

        protected override bool IsObject(object obj)
        {
            return obj is JObject;
        }

        protected override object Clone(object obj)
        {
            var jToken = obj as JToken;
            // DeepClone gives each row its own copy, so filling one row never changes the template
            // or the other rows.
            return jToken?.DeepClone();
        }

        protected override IEnumerable<object> GetAllObjectProperties(object obj)
        {
            var jToken = obj as JToken;
            if (jToken == null) return null;
            var props = jToken.GetAllTokenProperties();
            // Only properties whose value is JSON null are returned, so only these are offered for
            // filling and properties with values are left alone.
            return props?.Where(prop => prop?.Value?.Type == JTokenType.Null);
        }

        protected override void SetPropValue(object property, object value)
        {
            var jProp = property as JProperty;
            if (jProp != null)
            {
                // The value is wrapped in a new JValue, which replaces whatever token the property
                // held.
                jProp.Value = new JValue(value);
            }
        }

        protected override object GetPropValue(object prop)
        {
            var jProperty = prop as JProperty;
            return jProperty?.Value;
        }

        private void NullifyObjects(ref string jsonStr)
        {
            // Blank text is left as it is; a non-blank root that is not an object makes
            // JObject.Load throw.
            if (string.IsNullOrWhiteSpace(jsonStr)) return;
            using (var reader = new JsonTextReader(new StringReader(jsonStr)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                var jsonTextObj = JObject.Load(reader);
                if (jsonTextObj == null) return;
                jsonTextObj.CollapseNulls();
                jsonStr = jsonTextObj.ToString();
            }
        }
      
        protected override string RemoveEmptyElements(string bodyStr)
        {
            // As in LoadBodyToObject, date parsing is off so date-like strings keep their exact
            // text when empty elements are removed.
            JObject temp;
            // There is no blank check here as in LoadBodyToObject, so bodyStr must parse as a JSON
            // object.
            using (var reader = new JsonTextReader(new StringReader(bodyStr)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                temp = JObject.Load(reader);
            }
            temp.RemoveEmptyOrNullParams();
            return temp.ToString();
        }
    }

}
