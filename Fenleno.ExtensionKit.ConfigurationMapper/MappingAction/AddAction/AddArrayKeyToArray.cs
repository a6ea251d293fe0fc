/*
 * Gives AddKey a property named newKey holding an empty JArray, aimed at the tokens
 * TraverseToArray returns for the path.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.AddAction
{
    public class AddArrayKeyToArray : AddKey
    {
        public AddArrayKeyToArray(JObject json, string path, string newKey)
            : base(path, TraverseToArray(json, path), newKey, new JProperty(newKey, new JArray()))
        {

        }
    }
}
