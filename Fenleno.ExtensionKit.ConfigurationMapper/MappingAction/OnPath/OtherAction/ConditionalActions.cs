/*
 * For each object at the path that has the key, tests the key's value as text against a condition
 * collection and passes that object with either the true or the false action list to
 * Mapper.RemapActions.
 */
using Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition;

using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.OtherAction
{
    public class ConditionalActions : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly JArray _actionsTrue, _actionsFalse;
        private readonly ConditionCollection _conditions;

        public ConditionalActions(JObject json, string path, string key, ConditionCollection conditions,
            JArray actionsTrue,
            JArray actionsFalse) : base(path, key)
        {
            _json = json;
            _actionsTrue = actionsTrue;
            _actionsFalse = actionsFalse;
            _conditions = conditions;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            var jsons = TraverseToPath(_json, _path);

            while (jsons.Any())
            {
                var json = jsons.Dequeue();
                // Objects without the key are skipped, so neither action list runs for them.
                if (json[_key] == null)
                    continue;
                // The value is tested as its ToString text, so a number 5 is checked as "5".
                if (_conditions.Satisifes(json[_key].ToString()))
                    Mapper.RemapActions((JObject) json, _actionsTrue);
                else
                    Mapper.RemapActions((JObject) json, _actionsFalse);
            }

            return modified;
        }
    }
}
