/*
 * Renames a key on every node TraverseToPath finds at the path, reusing ChangeKey's rename loop.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction
{
    public class ChangeKeyName : ChangeKey
    {
        public ChangeKeyName(JObject json, string path, string oldKey, string newKey) : base(path,
            TraverseToPath(json, path),
            oldKey, newKey)
        {
        }
    }
}
