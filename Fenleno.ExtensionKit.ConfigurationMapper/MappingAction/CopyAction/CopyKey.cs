/*
 * Copies a key's value to a second key in every object TraverseToPath reaches when the action
 * runs, and leaves the original key in place.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CopyAction
{
    public class CopyKey : MappingAction
    {
        private readonly JObject _json;
        private readonly string _newKey;
        private readonly string _oldKey;

        public CopyKey(JObject json, string path, string oldKey, string newKey) : base(path, oldKey)
        {
            _json = json;
            _oldKey = oldKey;
            _newKey = newKey;
        }

        protected override void ExecuteAction()
        {
            // Traversal happens at execution rather than at construction, so changes made by
            // earlier actions are seen.
            var queue = TraverseToPath(_json, _path);

            while (queue.Count != 0)
            {
                var batchItem = (JObject) queue.Dequeue();

                var value = batchItem?[_oldKey];

                // The new key is added even if the old one is missing. JObject.Add throws on an
                // existing name, and Modify wraps that exception.
                batchItem?.Add(new JProperty(_newKey, value));
            }
        }
    }
}
