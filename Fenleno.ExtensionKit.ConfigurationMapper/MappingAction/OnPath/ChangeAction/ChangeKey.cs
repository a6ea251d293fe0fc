/*
 * Renames a key on JSON objects drawn from a queue the caller builds, draining that queue so a
 * repeat Modify returns false.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction
{
    public class ChangeKey : MappingActionOnPath
    {
        private readonly string _newKey, _oldKey;
        private readonly Queue<JToken> _queue;

        public ChangeKey(string path, Queue<JToken> queue, string oldKey, string newKey) : base(path, oldKey)
        {
            _queue = queue;
            _oldKey = oldKey;
            _newKey = newKey;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            while (_queue.Count != 0)
            {
                var token = _queue.Dequeue();
                // Arrays are flattened by requeuing their children.
                if (token is JArray array)
                {
                    foreach (var child in array)
                        _queue.Enqueue(child);
                    continue;
                }

                var value = (JObject) token;
                var val = value?[_oldKey];
                value?.Remove(_oldKey);
                // The old key is always removed; its value moves to the new name only if it is not
                // JSON null and the new key is free.
                if (val != null && !val.Type.Equals(JTokenType.Null) && value?[_newKey] == null)
                    value.Add(new JProperty(_newKey, val));
                // Set for every object, renamed or not.
                modified = true;
            }

            return modified;
        }
    }
};
