/*
 * Renames a key on every node TraverseToArray reaches under the path, using ChangeKey's rename
 * loop.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction
{
    public class ChangeArrayKeyName : ChangeKey
    {
        public ChangeArrayKeyName(JObject json, string path, string oldKey, string newKey) : base(path,
            TraverseToArray(json, path),
            oldKey, newKey)
        {
        }
    }
};
