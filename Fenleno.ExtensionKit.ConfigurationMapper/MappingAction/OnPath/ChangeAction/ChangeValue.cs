using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction
{
    /// <summary>
    /// Replaces the key's value on each queued node where it equals the old value, or wherever the
    /// key is present when no old value is given. It reports a modification whenever the queue
    /// was not empty.
    /// </summary>
    public class ChangeValue : MappingActionOnPath
    {
        private readonly JValue _newValue, _oldValue;
        private readonly Queue<JToken> _queue;

        public ChangeValue(string path, Queue<JToken> queue, string key, JValue oldValue, JValue newValue) : base(path,
            key)
        {
            _queue = queue;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;

            while (_queue.Count != 0)
            {
                var value = _queue.Dequeue();
                var val = value?[_key];
                if (val != null)
                    if (_oldValue != null)
                    {
                        if (_oldValue.Equals(val)) value[_key] = _newValue;
                    }
                    else
                    {
                        value[_key] = _newValue;
                    }

                modified = true;
            }

            return modified;
        }
    }
};
