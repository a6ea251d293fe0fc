/*
 * Adds a fixed string after each element of the array under the key, and stores the result as a
 * new array of strings.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ArrayValuesAction
{
    public class AddSuffixToArrayValues : MapArrayValuesAction
    {
        private readonly string _suffix;

        public AddSuffixToArrayValues(JObject json, string path, string key, string suffix)
            : base(json, path, key)
        {
            _suffix = suffix;
        }

        protected override JToken MapAction(IEnumerable<JToken> tokens)
        {
            // Elements arrive as strings, so suffix "-x" turns [1, 2] into ["1-x", "2-x"].
            return new JArray(tokens?.Select(t => $"{t}{_suffix}"));
        }
    }
}
