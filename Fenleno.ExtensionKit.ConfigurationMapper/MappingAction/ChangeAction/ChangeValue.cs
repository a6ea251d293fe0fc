/*
 * Replaces a key's value in each queued token only where the current value equals the given old
 * value. For example, key "mode" with old "fast" and new "slow" turns {"mode":"fast"} into
 * {"mode":"slow"} and leaves {"mode":"safe"} alone.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ChangeAction
{
    public class ChangeValue : MappingAction
    {
        private readonly JValue _newValue;
        private readonly JValue _oldValue;
        private readonly Queue<JToken> _queue;

        public ChangeValue(string path, Queue<JToken> queue, string key, JValue oldValue, JValue newValue) : base(
            path, key)
        {
            _queue = queue;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        protected override void ExecuteAction()
        {
            while (_queue.Count != 0)
            {
                // As in ChangeKey, the queue is drained here, so the action has effect only on its
                // first run.
                var batchItem = _queue.Dequeue();

                var key = batchItem?[_key];

                if (key != null && _oldValue.Equals(key))
                    batchItem[_key] = _newValue;
            }
        }
    }
}
