/*
 * Copies a key's value under a new name on every object at the path, resolving the path only when
 * Modify runs, so it sees earlier changes to the JSON.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.CopyAction
{
    public class CopyKey : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _newKey, _oldKey;

        public CopyKey(JObject json, string path, string oldKey, string newKey) : base(path, oldKey)
        {
            _json = json;
            _oldKey = oldKey;
            _newKey = newKey;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            var values = TraverseToPath(_json, _path);

            while (values.Count != 0)
            {
                var jsonValue = (JObject) values.Dequeue();

                var value = jsonValue?[_oldKey];
                if (value == null)
                    continue;
                // JObject.Add throws if the new key already exists, and Modify wraps that in a
                // MappingActionException.
                jsonValue?.Add(new JProperty(_newKey, value));
                modified = true;
            }

            return modified;
        }
    }
};
