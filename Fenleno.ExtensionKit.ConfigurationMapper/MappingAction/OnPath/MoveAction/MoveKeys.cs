using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction
{
    /// <summary>
    /// KeyName is a property that contains a list of which we want to MOVE to list of property lsit of future sibling
    /// </summary>
    public class MoveKeys : MappingActionOnPath
    {
        /// <summary>
        /// The key must hold an array on each old object; its items are appended to every array
        /// found at the new path.
        /// </summary>
        private readonly JObject _json;
        private readonly string _newPath, _oldPath;

        public MoveKeys(JObject json, string oldPath, string key, string newPath) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = newPath;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            var olds = TraverseToPath(_json, _oldPath);
            var arrs = TraverseToArray(_json, _newPath);

            foreach (var old in olds)
            {
                // This checks the type of the key's value, so only a key that holds an array
                // reaches the JArray cast.
                if (old[_key] == null || !old[_key].Type.Equals(JTokenType.Array))
                    continue;
                var values = AddValues(old);
                var copied = false;
                
                // Copy happens before removal because removing first would detach the values being
                // read.
                foreach (var arrList in arrs)
                {
                    CopyValues(arrList, values);
                    copied = true;
                }
                
                if (copied)
                {
                    RemoveValues(old);
           
                    modified = true;
                }
            }

            return modified;
        }

        private List<JToken> AddValues(JToken old)
        {
            var list = new List<JToken>();
            if (old == null)
                return list;

            //Adds current _key values to list
            foreach (var jToken in (JArray) old[_key]) 
                list.Add(jToken);

            return list;
        }

        private void CopyValues(JToken token, List<JToken> values)
        {
            if ((token == null) || (values == null))
                return;
            var jarr = (JArray) token;
            foreach (var value in values) jarr?.Add(value);
        }

        private void RemoveValues(JToken old)
        {
            (old as JObject)?.Remove(_key);
            if (!(old as JObject).HasValues)
            {
                if (old.Parent is JProperty)
                    old.Parent.Remove();
                else
                    old.Remove();
            }
        }
    }
}
