/*
 * Moves a key from each object on a path to the object one level up, whose path PushUpString
 * supplies. Both paths are resolved with TraverseToPathIdx. Each source entry is matched to the
 * next target entry with an equal index string, and targets passed over while searching are
 * discarded.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.MoveAction
{
    public class PushUp : MappingAction
    {
        private readonly JObject _json;
        private readonly string _newPath;
        private readonly string _oldPath;

        public PushUp(JObject json, string oldPath, string key) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = PushUpString(oldPath);
        }

        protected override void ExecuteAction()
        {
            var oldQueue = TraverseToPathIdx(_json, _oldPath);
            var newQueue = TraverseToPathIdx(_json, _newPath);

            while (oldQueue.Count != 0)
            {
                var oldToken = oldQueue.Dequeue();
                var token = (JObject) oldToken?.Token;
                var newPathToken = newQueue?.Dequeue();

                // When no target matches, Dequeue on the emptied queue throws and Modify reports
                // it.
                while (oldToken?.PrevArr != newPathToken?.PrevArr)
                    newPathToken = newQueue?.Dequeue();

                // Matching runs first, so a blank key still consumes targets but moves nothing.
                if (string.IsNullOrWhiteSpace(_key)) continue;
                var tokenValue = token?[_key];

                // For example, with old path "a.b" and key "k", a matched {"a":{"b":{"k":1}}} ends
                // as {"a":{"b":{},"k":1}}. JObject.Add throws if the parent already has the key.
                if (tokenValue == null || tokenValue.Type == JTokenType.Null) continue;
                ((JObject) newPathToken?.Token)?.Add(new JProperty(_key, tokenValue));

                // The emptied source object is left in place, unlike in RemoveKey, which prunes
                // empty objects.
                token.Remove(_key);
            }
        }

        /// <summary>
        /// Drops the last segment, e.g. "a.b.c" gives "a.b"; a path with one segment gives the
        /// root (an empty path), and an empty path is returned unchanged.
        /// </summary>
        private static string PushUpString(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;

            var split = path.Split('.').ToList();
            if (split.Count <= 1) return string.Empty;

            split.RemoveAt(split.Count - 1);

            return string.Join(".", split.ToArray());
        }
    }
}
