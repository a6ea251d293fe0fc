/*
 * For each token found at the path, evaluates a condition collection. It then passes the token to
 * Mapper.RemapActions with either the true or the false action list, so nested rules run against
 * each matched object.
 */
using System.Linq;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.OtherAction
{
    public class MultiConditionalActions : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly JArray _actionsTrue;
        private readonly JArray _actionsFalse;
        private readonly MultiConditionCollection _multiConditions;

        /// <summary>
        /// The key passed to the base is empty because this action reads no single key.
        /// </summary>
        public MultiConditionalActions(JObject json, string path, MultiConditionCollection multiConditions, JArray actionsTrue, JArray actionsFalse)
            : base(path, string.Empty)
        {
            _json = json;
            _multiConditions = multiConditions;
            _actionsTrue = actionsTrue;
            _actionsFalse = actionsFalse;
        }

        protected override bool ExecuteAction()
        {
            bool status = false;

            var tokens = TraverseToPath(_json, _path);
            while (tokens.Any())
            {
                JToken token = tokens.Dequeue();

                // Without a condition collection, the false branch is chosen.
                bool conditionSatisfied = _multiConditions != null && _multiConditions.Satisfies(token);

                // The cast throws InvalidCastException if the path reaches a token that is not an
                // object.
                Mapper.RemapActions((JObject)token, conditionSatisfied ? _actionsTrue : _actionsFalse);

                status = true;
            }

            // True whenever at least one token was found, whichever branch ran.
            return status;
        }
    }
}
