/*
 * Renames a key in each token TraverseToArray reaches. ChangeKey then expands any array token it
 * is given into that array's elements.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ChangeAction
{
    public class ChangeArrayKeyName : ChangeKey
    {
        public ChangeArrayKeyName(JObject json, string path, string oldKey, string newKey) : base(path,
            TraverseToArray(json, path), oldKey, newKey)
        {
        }
    }
}
