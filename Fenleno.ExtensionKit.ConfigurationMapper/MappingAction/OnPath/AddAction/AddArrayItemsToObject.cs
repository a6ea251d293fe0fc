/*
 * Rewrites each array reached by the path into an array of single-property objects, so a list of
 * plain values becomes a list of records keyed by the given name, changing the passed JSON tree in
 * place.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.AddAction
{
    public class AddArrayItemsToObject : MappingActionOnPath
    {
        private readonly JObject _json;

        public AddArrayItemsToObject(JObject json, string path, string key) : base(path, key)
        {
            _json = json;
        }

        protected override bool ExecuteAction()
        {
            bool status = false;

            var tokens = TraverseToArray(_json, _path);
            while (tokens.Count > 0)
            {
                JToken token = tokens.Dequeue();

                if (token is JArray list)
                {
                    var jArray = new JArray();

                    foreach (JToken t in list)
                    {
                        var jObject = new JObject { [_key] = t };
                        jArray.Add(jObject);
                    }

                    // Only arrays held by a named property are replaced, and an array directly
                    // inside another array is skipped. With key "name", "tags": ["a","b"] becomes
                    // "tags": [{"name":"a"},{"name":"b"}], and the method returns true once any
                    // array is replaced.
                    if (token.Parent is JProperty property)
                    {
                        property.Value = jArray;
                        status = true;
                    }
                }
            }

            return status;
        }
    }
}
