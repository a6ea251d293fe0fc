/*
 * Wraps typed old and new values in JValue tokens so ChangeValue can replace matching values at
 * nodes TraverseToPath finds.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction
{
    public class ChangeKeyValue<T, TK> : ChangeValue
    {
        public ChangeKeyValue(JObject json, string path, string key, T oldValue, TK newValue) : base(path,
            TraverseToPath(json, path), key, new JValue(oldValue), new JValue(newValue))
        {
        }
    }
};
