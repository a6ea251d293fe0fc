/*
 * Maps array values into objects that each hold one property, named by the objectKey argument,
 * whose value is the original element.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ArrayValuesAction
{
    public class JoinArrayValuesToObjects : MapArrayValuesActionOnPath
    {
        private readonly string _separator;

        public JoinArrayValuesToObjects(JObject json, string path, string key, string objectKey) : base(json, path, key)
        {
            _separator = objectKey;
        }

        protected override JToken MapAction(IEnumerable<JToken> tokens)
        {
            // For ["x","y"] and objectKey "id", the result is [{"id":"x"},{"id":"y"}]; no input
            // tokens gives an empty array.
            JToken result = new JArray();

            foreach (JToken token in tokens)
                ((JArray)result).Add(new JObject(new JProperty(_separator, token)));

            return result;
        }
    }
}
