using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction
{
    /// <summary>
    /// Moves a key from objects at the old path to objects at the new path. Old and new nodes are
    /// paired when their paths overlap.
    /// </summary>
    public class MoveKey : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _newPath, _oldPath;

        public MoveKey(JObject json, string oldPath, string key, string newPath) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = newPath;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            var olds = TraverseToPath(_json, _oldPath);
            var news = TraverseToPath(_json, _newPath);

            foreach (var old in olds)
            foreach (var newd in news)
            {
                var property = old?[_key];
                // Error condition catches:
                //  1) No matching new path
                //  2) Doesn't have value
                //  3) Value is null
                if ((news.Count == 0 || property == null) || property.Type.Equals(JTokenType.Null))
                    continue;

                // Objects path, Quick and dirty check that they are from the same object
                if (!SameParentPath(old?.Path, newd?.Path) || (newd as JObject) == null)
                    continue;

                // Add node at new path 
                (newd as JObject).Add(new JProperty(_key, property));

                // Remove node from old path
                (old as JObject).Remove(_key);

                // If this was the last item on the old path then remove the object
                if (old != null && !old.HasValues)
                {
                    if (old.Parent is JProperty)
                        old.Parent.Remove();
                    else
                        old.Remove();
                }

                modified = true;
            }

            return modified;
        }
    }
};
