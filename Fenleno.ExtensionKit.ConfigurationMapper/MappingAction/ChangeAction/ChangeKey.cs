/*
 * Renames a key in every queued object. ChangeKey drains a queue handed in by a subclass, expands
 * arrays into their items, removes the old key and re-adds its value under the new name at the end
 * of the object.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ChangeAction
{
    public class ChangeKey : MappingAction
    {
        private readonly string _newKey;
        private readonly string _oldKey;
        private readonly Queue<JToken> _queue;

        public ChangeKey(string path, Queue<JToken> queue, string oldKey, string newKey) : base(path, oldKey)
        {
            _queue = queue;
            _oldKey = oldKey;
            _newKey = newKey;
        }

        protected override void ExecuteAction()
        {
            // The queue is consumed, so a second Modify on the same action finds it empty and
            // changes nothing.
            while (_queue.Count != 0)
            {
                var token = _queue.Dequeue();
                // Array items go to the back of the queue, so nested arrays are flattened as well.
                if (token is JArray array)
                {
                    foreach (var child in array)
                        _queue.Enqueue(child);
                    continue;
                }

                var batchItem = (JObject) token;
                var valueToken = batchItem?[_oldKey];

                batchItem?.Remove(_oldKey);
                // A key that is missing or holds JSON null is dropped rather than renamed.
                // JObject.Add throws if the new key already exists, and Modify wraps that
                // exception.
                if (valueToken != null && valueToken.Type != JTokenType.Null)
                    batchItem?.Add(new JProperty(_newKey, valueToken));
            }
        }
    }
}
