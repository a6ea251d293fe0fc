/*
 * Moves a key from each object on one path into the object at the same position on another path.
 * Both paths are resolved with TraverseToPath before anything moves, and the two queues are paired
 * strictly by order.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.MoveAction
{
    public class MoveKey : MappingAction
    {
        private readonly JObject _json;
        private readonly string _newPath;
        private readonly string _oldPath;

        public MoveKey(JObject json, string oldPath, string key, string newPath) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = newPath;
        }

        protected override void ExecuteAction()
        {
            var oldQueue = TraverseToPath(_json, _oldPath);
            var newQueue = TraverseToPath(_json, _newPath);

            while (oldQueue.Count != 0)
            {
                var token = (JObject) oldQueue.Dequeue();
                // A target is taken even when its source is skipped, which keeps the pairs
                // aligned. If there are too few targets, Dequeue throws and Modify wraps the
                // exception.
                var newPathToken = newQueue.Dequeue();

                var tokenValue = token?[_key];
                // Missing or JSON-null values stay where they are.
                if (tokenValue == null || tokenValue.Type == JTokenType.Null) continue;
                ((JObject) newPathToken)?.Add(new JProperty(_key, tokenValue));

                // Removal follows the add. For example, {"a":{"x":1},"b":{}} with old path "a",
                // key "x" and new path "b" becomes {"a":{},"b":{"x":1}}.
                token.Remove(_key);
            }
        }
    }
}
