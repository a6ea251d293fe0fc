/*
 * Wraps each element of the array under the key in its own object. The property name is fixed at
 * construction, and a null name is rejected there.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ArrayValuesAction
{
    public class ArrayElementToObject : MapArrayValuesAction
    {
        private readonly string _newPropertyName;

        public ArrayElementToObject(JObject json, string path, string key, string newPropertyName)
            : base(json, path, key)
        {
            _newPropertyName = newPropertyName ?? throw new ArgumentNullException(nameof(newPropertyName));
        }

        protected override JToken MapAction(IEnumerable<JToken> tokens)
        {
            var result = new List<JToken>();
            // Elements arrive as strings, so with the name "v" the array [1, 2] becomes
            // [{"v":"1"},{"v":"2"}]. An empty or missing array yields [].
            foreach (var token in tokens ?? new List<JToken>())
            {
                var obj = new JObject();
                obj.Add(_newPropertyName, token);
                result.Add(JToken.FromObject(obj));
            }

            return new JArray(result);
        }
    }
}
