/*
 * Wraps the typed old and new values in JValue so that ChangeValue can compare and assign them as
 * JSON values.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ChangeAction
{
    public class ChangeKeyValue<T,TK> : ChangeValue
    {
        public ChangeKeyValue(JObject json, string path, string key, T oldValue, TK newValue) : base(path,
            TraverseToPath(json, path), key, new JValue(oldValue), new JValue(newValue))
        {
        }
    }
}
