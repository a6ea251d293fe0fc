/*
 * Deletes a key from every object TraverseToPath reaches, then removes any object this leaves
 * empty from its parent.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.RemoveAction
{
    public class RemoveKey : MappingAction
    {
        private readonly JObject _json;

        public RemoveKey(JObject json, string path, string key) : base(path, key)
        {
            _json = json;
        }

        protected override void ExecuteAction()
        {
            var queue = TraverseToPath(_json, _path);

            while (queue.Count != 0)
            {
                var batchItem = (JObject) queue.Dequeue();

                batchItem?.Remove(_key);
                
                // Objects that still have keys, and the root, which has no parent, stay. Objects
                // that were already empty are pruned even if the key was absent. For example,
                // {"a":{"b":1}} with path "a" and key "b" empties "a", so property "a" is removed
                // and the root becomes {}.
                if (batchItem == null || batchItem.HasValues) continue;
                
                // An object held by a property is removed together with its property; one inside
                // an array is removed from the array. Only this one level is pruned.
                if (batchItem.Parent is JProperty property)
                    property.Remove();
                else if (batchItem.Parent != null)
                    batchItem.Remove();
            }
        }
    }
}
