/*
 * Joins the elements of the array under the key into one string with the separator, and stores
 * that string in place of the array.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ArrayValuesAction
{
    public class JoinArrayValues : MapArrayValuesAction
    {
        private readonly string _separator;

        public JoinArrayValues(JObject json, string path, string key, string separator)
            : base(json, path, key)
        {
            _separator = separator;
        }

        protected override JToken MapAction(IEnumerable<JToken> tokens)
        {
            // Separator "," turns ["a","b"] into "a,b". An empty element list gives an empty
            // string.
            return string.Join(_separator, tokens?.Select(t => t?.ToString() ?? string.Empty) ?? new string[0]);
        }
    }
}
