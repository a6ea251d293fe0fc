/*
 * Gives AddKey a property named newKey holding the supplied value, aimed at the tokens
 * TraverseToPath returns for the path.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.AddAction
{
    public class AddObjectKeyAndValue : AddKey
    {
        public AddObjectKeyAndValue(JObject json, string path, string newKey, object value)
            : base(path, TraverseToPath(json, path), newKey, new JProperty(newKey, value))
        {

        }
    }
}
