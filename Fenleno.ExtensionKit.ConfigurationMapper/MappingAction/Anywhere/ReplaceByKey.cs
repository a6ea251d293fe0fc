using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.Anywhere
{
    /// <summary>
    /// Sets the value of the key in every object of the configuration that has it (any depth).
    /// Mapper action "replaceByKey".
    /// </summary>
    public class ReplaceByKey : MappingActionAnywhere
    {
        private readonly string _newValue;

        public ReplaceByKey(JObject json, string key, string newValue) : base(json, key)
        {
            _newValue = newValue;
        }

        protected override bool ExecuteAction()
        {
            bool modified = false;
            foreach (JObject obj in GetObjects() ?? new System.Collections.Generic.List<JObject>())
            {
                obj[_key] = _newValue;
                modified = true;
            }

            return modified;
        }
    }

    /// <summary>
    /// Like ReplaceByKey, but only where the key's current value equals oldValue.
    /// Mapper action "replaceByKeyAndValue".
    /// </summary>
    public class ReplaceByKeyAndValue : MappingActionAnywhere
    {
        private readonly string _oldValue;
        private readonly string _newValue;

        public ReplaceByKeyAndValue(JObject json, string key, string oldValue, string newValue) : base(json, key)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        protected override bool ExecuteAction()
        {
            bool modified = false;
            foreach (JObject obj in GetObjects() ?? new System.Collections.Generic.List<JObject>())
            {
                if (obj[_key]?.Type == JTokenType.Null ? _oldValue != null : obj[_key]?.ToString() != _oldValue)
                    continue;

                obj[_key] = _newValue;
                modified = true;
            }

            return modified;
        }
    }
}
