/*
 * Moves a named key from each object at a path into its matching object one level up, for example
 * from each Config.Tables entry into Config. The constructor derives the parent path once.
 * ExecuteAction then walks the old and new path results in step, pairing each old object with a
 * new object whose PrevArr matches, and reports whether any key moved.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction
{
    /// <summary>
    ///     Moves Key Up 
    /// push_up
    /// - Config.Tables[*] => Config.Tables
    /// - Config.Tables[DimEmployee] => Config
    /// - Config.Tables[DimEmployee].Columns[*] => Config.Tables[DimEmployee]
    /// </summary>
    public class PushUp : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _newPath, _oldPath;

        /// <summary>
        /// The target is one level up. For example, "Config.Tables.Columns" becomes
        /// "Config.Tables"; a one-segment path gives the root.
        /// </summary>
        public PushUp(JObject json, string oldPath, string key) : base(oldPath, key)
        {
            _json = json;
            _oldPath = oldPath;
            _newPath = PushUpString(oldPath);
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
                var newIdx = news?.Dequeue();

                while (oldIdx?.PrevArr != newIdx?.PrevArr) newIdx = news?.Dequeue();

                // The key check comes after dequeuing, so a skipped entry still keeps the queues
                // aligned.
                if (string.IsNullOrWhiteSpace(_key))
                    continue;
                var property = old?[_key];
                // A missing key or a JSON null value stays where it is and does not count as a
                // change.
                if (property == null || property.Type.Equals(JTokenType.Null))
                    continue;
                var newd = (JObject) newIdx?.Token;
                newd?.Add(new JProperty(_key, property));
                old.Remove(_key);
                modified = true;
            }


            return modified;
        }

        private static string PushUpString(string path)
        {
            // Null or empty paths come back unchanged.
            if (string.IsNullOrEmpty(path))
                return path;

            var pathParts = path.Split('.').ToList();

            if (pathParts.Count <= 1)
                return string.Empty;

            pathParts.RemoveAt(pathParts.Count - 1);

            return string.Join(".", pathParts.ToArray());
        }
    }
}
