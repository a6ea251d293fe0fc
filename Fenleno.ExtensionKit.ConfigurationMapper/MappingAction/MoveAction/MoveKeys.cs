/*
 * Appends the items of an array-valued key, in each object on the old path, to the array at the
 * same position on the new path, then deletes the key. Sources come from TraverseToPath and
 * targets from TraverseToArray, so the target array itself is queued. The two queues are paired by
 * order.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.MoveAction
{
    public class MoveKeys : MappingAction
    {
        private readonly JObject _json;
        private readonly string _newPath;
        private readonly string _oldPath;

        public MoveKeys(JObject json, string oldPath, string key, string newPath) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = newPath;
        }

        protected override void ExecuteAction()
        {
            var oldQueue = TraverseToPath(_json, _oldPath);
            var newQueue = TraverseToArray(_json, _newPath);

            while (oldQueue.Count != 0)
            {
                var token = (JObject) oldQueue.Dequeue();
                var newTokenArr = newQueue.Dequeue();

                var keyBackup = new List<JToken>();

                // Missing or non-array keys are skipped, but their target has already been taken,
                // which keeps the pairing aligned.
                if (token[_key] == null) continue;
                if (!token[_key].Type.Equals(JTokenType.Array)) continue;

                // Items are gathered into a list first, so the source array is fully read before
                // the target changes.
                foreach (var oldQueueChild in (JArray) token[_key])
                    keyBackup.Add(oldQueueChild);

                var newArray = (JArray) newTokenArr;

                foreach (var backup in keyBackup)
                    newArray?.Add(backup);

                // For example, {"src":{"items":[1,2]},"dst":{"list":[0]}} with old path "src", key
                // "items" and new path "dst.list" gives list [0,1,2] and src {}.
                token.Remove(_key);
            }
        }
    }
}
