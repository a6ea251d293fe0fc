/*
 * Renames a key in the objects TraverseToPath finds, with array values already expanded into their
 * elements.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ChangeAction
{
    public class ChangeKeyName : ChangeKey
    {
        public ChangeKeyName(JObject json, string path, string oldKey, string newKey) : base(path,
            TraverseToPath(json, path), oldKey, newKey)
        {
        }
    }
}
