/*
 * Builds two mapping actions that pass CastValue a key and JTokenType.Null as the target type. The
 * value variant gathers tokens with TraverseToPath, which expands arrays into their elements; the
 * array variant uses TraverseToArray, which keeps arrays whole.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CastAction
{
    public class CastToNullOperations
    {
        public class CastValueToNull : CastValue
        {
            public CastValueToNull(JObject json, string path, string key) : base(path, TraverseToPath(json, path),
                key, JTokenType.Null)
            {
            }
        }

        public class CastArrayToNull : CastValue
        {
            public CastArrayToNull(JObject json, string path, string key) : base(path, TraverseToArray(json, path),
                key, JTokenType.Null)
            {
            }
        }
    }
}
