/*
 * Copies the value under the key from each object at the old path into every object at the new
 * path whose path SameParentPath accepts, trying every pair of source and target. The source
 * property is left in place.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction
{
    public class MoveKeyToAll : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _newPath;
        private readonly string _oldPath;

        public MoveKeyToAll(JObject json, string oldPath, string key, string newPath) : base(oldPath, key)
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

            foreach (JToken oldToken in oldTokens)
            {
                foreach (JToken newToken in newTokens)
                {
                    try
                    {
                        // A missing key or an explicit JSON null is skipped without setting the
                        // status.
                        JToken value = oldToken?[_key];

                        if (newTokens.Count == 0 || value == null || value.Type == JTokenType.Null)
                            continue;

                        var parentToken = newToken as JObject;

                        // Targets that are not objects, or that SameParentPath rejects for this
                        // source, are skipped.
                        if (!SameParentPath(oldToken?.Path, parentToken?.Path) || parentToken == null)
                            continue;

                        // JObject.Add throws ArgumentException when the target already has a
                        // property of that name. The catch below swallows it, the existing value
                        // stays, and the pair still sets the status to true.
                        parentToken?.Add(new JProperty(_key, value));
                    }
                    catch (ArgumentException)
                    {
                    }

                    status = true;
                }
            }

            return status;
        }
    }
}
