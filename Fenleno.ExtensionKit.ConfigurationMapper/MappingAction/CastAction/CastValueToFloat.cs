/*
 * Passes CastValue the tokens TraverseToPath finds for the path, the key, and JTokenType.Float.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CastAction
{
    public class CastValueToFloat : CastValue
    {
        public CastValueToFloat(JObject json, string path, string key)
            : base(path, TraverseToPath(json, path), key, JTokenType.Float)
        {

        }
    }
}
