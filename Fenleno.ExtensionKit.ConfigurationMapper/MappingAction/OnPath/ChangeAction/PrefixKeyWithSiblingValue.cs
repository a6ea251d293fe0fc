/*
 * Renames a key on each object at the path by prefixing it with a sibling key's value as text,
 * skipping objects that lack the key or have a blank sibling value.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction
{
    public class PrefixKeyWithSiblingValue : MappingActionOnPath
    {
        private readonly string _sibling;
        private readonly Queue<JToken> _queue;

        public PrefixKeyWithSiblingValue(JObject json, string path, string key, string sibling) : base(path, key)
        {
            _queue = TraverseToPath(json, path);
            _sibling = sibling;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            while (_queue.Count != 0)
            {
                var value = (JObject)_queue.Dequeue();
                var val = value?[_key];
                var siblingValue = value?[_sibling]?.ToString();
                if (val != null && !string.IsNullOrWhiteSpace(siblingValue))
                {
                    // The value is written under the new name before the old key is removed; key
                    // Name with sibling value Dim gives DimName.
                    value[siblingValue + _key] = val;
                    value.Remove(_key);
                }

                modified = true;
            }

            return modified;
        }
    }
}
