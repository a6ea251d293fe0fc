/*
 * Builds two mapping actions that pass CastValue a key and JTokenType.Undefined as the target
 * type. The value variant gathers tokens with TraverseToPath, which expands arrays into their
 * elements; the array variant uses TraverseToArray, which keeps arrays whole.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CastAction
{
    public class CastToUndefinedOperations
    {
        public class CastValueToUndefined : CastValue
        {
            public CastValueToUndefined(JObject json, string path, string key) : base(path, TraverseToPath(json, path),
                key, JTokenType.Undefined)
            {
            }
        }

        public class CastArrayToUndefined : CastValue
        {
            public CastArrayToUndefined(JObject json, string path, string key) : base(path, TraverseToArray(json, path),
                key, JTokenType.Undefined)
            {
            }
        }
    }
}
