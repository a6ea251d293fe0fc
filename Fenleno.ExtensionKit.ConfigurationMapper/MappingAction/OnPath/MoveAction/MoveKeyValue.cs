/*
 * Moves an object value stored under the key from each object at the old path into an array under
 * the same key on every object at the new path. It then deletes the key from the source and
 * removes sources left empty. Nothing changes when the new path matches nothing.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction
{
    public class MoveKeyValue : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _newPath;
        private readonly string _oldPath;

        public MoveKeyValue(JObject json, string oldPath, string key, string newPath) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = newPath;
        }

        protected override bool ExecuteAction()
        {
            bool status = false;

            var oldTokens = TraverseToPath(_json, _oldPath);
            var newTokens = TraverseToPath(_json, _newPath);
            if (newTokens.Count == 0)
            {
                return false;
            }

            foreach (JToken oldToken in oldTokens)
            {
                if (!(oldToken is JObject oldObject)) continue;
                // Sources whose key is missing or holds anything but an object are left untouched.
                if (!(oldObject[_key] is JObject value)) continue;

                foreach (JToken newToken in newTokens)
                {
                    if (!(newToken is JObject newObject)) continue;

                    // A missing key, or one holding a non-array value, is replaced by a new empty
                    // array, so an existing scalar there is lost.
                    if (!(newObject[_key] is JArray newValues))
                    {
                        newValues = new JArray();
                        newObject[_key] = newValues;
                    }

                    // Each target receives its own deep clone, so one source can feed several
                    // targets without sharing a token.
                    newValues.Add(value.DeepClone());
                    status = true;
                }

                // The key is removed even when no target was an object. For example,
                // {"db":{"host":"h"}} with key "db" loses "db", becomes {}, and is then removed
                // from its container.
                oldObject.Remove(_key);
                if (!oldObject.HasValues)
                {
                    if (oldToken.Parent is JProperty parentProperty)
                    {
                        parentProperty.Remove();
                    }
                    else
                    {
                        oldToken.Remove();
                    }
                }
            }

            return status;
        }
    }
}
