/*
 * Moves a key from each object on a path into a child one segment deeper, named by pushTo. Both
 * paths are resolved with TraverseToPathIdx. Each source entry is matched to the next target entry
 * whose index string equals the source's string followed by ".0". Targets are consumed in order,
 * so entries passed over while searching are not reused.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.MoveAction
{
    public class PushDown : MappingAction
    {
        private readonly JObject _json;
        private readonly string _newPath;
        private readonly string _oldPath;

        public PushDown(JObject json, string oldPath, string pushTo, string key) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = PushDownString(oldPath, pushTo);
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

                // If no target matches, Dequeue on the emptied queue throws and Modify reports it.
                while (oldToken?.PrevArr + ".0" != newPathToken?.PrevArr)
                    newPathToken = newQueue?.Dequeue();

                // Matching happens before this check, so a blank key still advances the target
                // queue while moving nothing.
                if (string.IsNullOrWhiteSpace(_key)) continue;
                var tokenValue = token?[_key];

                // Missing or JSON-null values stay in place. Otherwise the key is added to the
                // target and then removed from the source.
                if (tokenValue == null || tokenValue.Type == JTokenType.Null) continue;
                ((JObject) newPathToken?.Token)?.Add(new JProperty(_key, tokenValue));

                token.Remove(_key);
            }
        }

        private static string PushDownString(string path, string newPart)
        {
            // For example, "a" with "b" gives "a.b", and an empty path gives just "b", a child of
            // the root.
            if (string.IsNullOrEmpty(path)) return newPart;

            var split = path.Split('.').ToList();
            split.Add(newPart);

            return string.Join(".", split.ToArray());
        }
    }
}
