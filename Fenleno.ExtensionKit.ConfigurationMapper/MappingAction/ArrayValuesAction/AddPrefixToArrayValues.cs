/*
 * Puts a fixed string in front of each element of the array under the key, and stores the result
 * as a new array of strings.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ArrayValuesAction
{
    public class AddPrefixToArrayValues : MapArrayValuesAction
    {
        private readonly string _prefix;

        public AddPrefixToArrayValues(JObject json, string path, string key, string prefix)
            : base(json, path, key)
        {
            _prefix = prefix;
        }

        protected override JToken MapAction(IEnumerable<JToken> tokens)
        {
            // Elements arrive as strings, so prefix "id-" turns [1, 2] into ["id-1", "id-2"].
            return new JArray(tokens?.Select(t => $"{_prefix}{t}"));
        }
    }
}
