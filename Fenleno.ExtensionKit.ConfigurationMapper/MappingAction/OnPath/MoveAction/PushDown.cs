/*
 * Moves a key from each object at a path into a child found by appending one part to that path.
 * Both levels come from TraverseToPathIdx, which records the array indices used to reach each
 * node, and the two queues are drained in step to pair each source with a target.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction
{
    /// <summary>
    ///     Moves Key Down 
    /// push_down
    /// - Config.Tables[*].Columns => *
    /// - Config.Tables[DimEmployee].Sheets => Tables
    /// - Config.Tables[DimEmployee].Columns[1] => *
    /// </summary>
    public class PushDown : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _newPath, _oldPath;

        public PushDown(JObject json, string oldPath, string pushTo, string key) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            // PushDownString appends the part: path Config.Tables with part Columns gives
            // Config.Tables.Columns, and an empty path gives just the part.
            _newPath = PushDownString(oldPath, pushTo);
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            var olds = TraverseToPathIdx(_json, _oldPath);
            var news = TraverseToPathIdx(_json, _newPath);
            while (olds.Count != 0)
            {
                var oldIdx = olds.Dequeue();
                var old = (JObject) oldIdx?.Token;
                // Skips targets until one's index string is the source's plus .0, pairing each
                // source with the first item of its own child array.
                var newIdx = news?.Dequeue();

                while (oldIdx?.PrevArr + ".0" != newIdx?.PrevArr) newIdx = news?.Dequeue();

                if (string.IsNullOrWhiteSpace(_key))
                    continue;
                var property = old?[_key];
                if (property == null || property.Type.Equals(JTokenType.Null))
                    continue;
                var newd = (JObject) newIdx?.Token;
                newd?.Add(new JProperty(_key, property));
                old.Remove(_key);
                modified = true;
            }


            return modified;
        }

        private static string PushDownString(string path, string newPart)
        {
            if (string.IsNullOrEmpty(path))
                return newPart;

            var pathParts = path.Split('.').ToList();

            pathParts.Add(newPart);

            return string.Join(".", pathParts.ToArray());
        }
    }
}
