/*
 * Passes CastValue the tokens TraverseToPath finds when the action is built, along with the key
 * and JTokenType.Array as the target type.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CastAction
{
    public class CastValueToArray : CastValue
    {
        public CastValueToArray(JObject json, string path, string key) : base(path, TraverseToPath(json, path),
            key, JTokenType.Array)
        {
        }
    }
}
