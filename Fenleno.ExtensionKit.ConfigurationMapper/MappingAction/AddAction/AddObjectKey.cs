/*
 * Gives AddKey a property named newKey holding an empty JObject, aimed at the tokens
 * TraverseToPath returns for the path.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.AddAction
{
    public class AddObjectKey : AddKey
    {
        public AddObjectKey(JObject json, string path, string newKey)
            : base(path, TraverseToPath(json, path), newKey, new JProperty(newKey, new JObject()))
        {

        }
    }
}
