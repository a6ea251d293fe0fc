/*
 * Renames a key by putting the string form of a sibling key's value in front of it, in every
 * object TraverseToPath reaches when the action is built. For example, key "Name" with sibling
 * "Lang" set to "en" becomes "enName".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ChangeAction
{
    public class PrefixKeyWithSiblingValue : MappingAction
    {
        private readonly string _sibling;
        private readonly Queue<JToken> _queue;

        public PrefixKeyWithSiblingValue(JObject json, string path, string key, string sibling) : base(path, key)
        {
            _queue = TraverseToPath(json, path);
            _sibling = sibling;
        }

        protected override void ExecuteAction()
        {
            while (_queue.Count != 0)
            {
                var batchItem = (JObject) _queue.Dequeue();

                var keyToken = batchItem?[_key];
                var siblingValue = batchItem?[_sibling]?.ToString();

                // Objects that lack the key, or whose sibling is missing or blank, keep the key
                // unchanged.
                if (keyToken == null || string.IsNullOrWhiteSpace(siblingValue)) continue;
                // The indexer setter replaces a property that already has the new name instead of
                // throwing. The old key is removed only after the new one is written.
                batchItem[siblingValue + _key] = keyToken;
                batchItem.Remove(_key);
            }
        }
    }
}
