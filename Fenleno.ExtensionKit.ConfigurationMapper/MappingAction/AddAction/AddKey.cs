/*
 * Empties a queue of target tokens, built by the caller before construction, and adds one prepared
 * property to each target. Objects receive the property directly, and arrays receive a new object
 * that holds it. Because the queue is emptied, running the action a second time adds nothing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.AddAction
{
    public class AddKey : MappingAction
    {
        private readonly JProperty _property;
        private readonly Queue<JToken> _queue;

        public AddKey(string path, Queue<JToken> queue, string key, JProperty property)
            : base(path, key)
        {
            _queue = queue;
            _property = property;
        }

        protected override void ExecuteAction()
        {
            while (_queue.Count != 0)
            {
                // Other token types throw ArgumentOutOfRangeException, which derives from
                // ArgumentException. Duplicate names make JObject.Add throw ArgumentException.
                // Both are caught here, so that token is skipped and the loop continues.
                try
                {
                    var queueItem = _queue.Dequeue();

                    switch (queueItem.Type)
                    {
                        case JTokenType.Object:
                            ((JObject)queueItem).Add(_property);
                            break;
                        case JTokenType.Array:
                            ((JArray)queueItem).Add(new JObject(_property));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (ArgumentException)
                {
                }
            }
        }
    }
}
