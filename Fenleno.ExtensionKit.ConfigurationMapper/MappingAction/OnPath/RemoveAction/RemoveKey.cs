/*
 * Removes a key from every object at the path, then prunes containers that the removal left empty.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.RemoveAction
{
    public class RemoveKey : MappingActionOnPath
    {
        private readonly JObject _json;

        public RemoveKey(JObject json, string path, string key) : base(path, key)
        {
            _json = json;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            var jsonParents = TraverseToPath(_json, _path);

            while (jsonParents != null && jsonParents.Count != 0)
            {
                var jsonParent = (JObject) jsonParents.Dequeue();

                jsonParent?.Remove(_key);

                var parentsParent = jsonParent?.Parent;
                // An emptied object is detached only when its parent holds other items, so a lone
                // child is left for the checks below.
                if (jsonParent != null && !jsonParent.HasValues && jsonParent?.Parent != null && jsonParent.Parent?.Count > 1)
                    if (jsonParent?.Type == JTokenType.Object)
                        jsonParent?.Remove();

                // When the array held just this object and it is now empty, the array's parent is
                // removed, taking the whole array away.
                if (parentsParent != null && parentsParent.Type == JTokenType.Array && parentsParent?.Count == 1)
                    if (parentsParent?[0]?.HasValues == false)
                        parentsParent?.Parent?.Remove();

                // An emptied object that is a property's value is removed together with that
                // property.
                if (parentsParent != null && parentsParent.Type == JTokenType.Property && parentsParent.Count == 1)
                    if (parentsParent.First?.HasValues == false)
                        parentsParent.Remove();

                modified = true;
            }

            return modified;
        }
    }
}
