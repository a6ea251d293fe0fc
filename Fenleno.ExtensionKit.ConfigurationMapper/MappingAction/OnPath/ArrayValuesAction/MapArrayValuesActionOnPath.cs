// The on-path generation of MapArrayValuesAction (JoinArrayValuesToObjects derives from it): same mapping, reports whether it changed anything.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ArrayValuesAction
{
    /// <summary>
    /// Rewrites the array held under the key in each object reached through the path: its elements
    /// are turned into text and passed to MapAction, and MapAction's result replaces the key's
    /// value. ExecuteAction drains the queue that TraverseToArray gives for the path; objects are
    /// mapped directly, arrays have each element mapped, and other tokens are skipped. It reports
    /// true once any value was assigned. A derived class supplies only MapAction, as ExecuteAction
    /// is sealed.
    /// </summary>
    public abstract class MapArrayValuesActionOnPath : MappingActionOnPath
    {
        private readonly JObject _json;

        protected MapArrayValuesActionOnPath(JObject json, string path, string key)
            : base(path, key)
        {
            _json = json;
        }

        protected sealed override bool ExecuteAction()
        {
            bool modified = false;
            var queueItems = TraverseToArray(_json, _path);
            while (queueItems != null && queueItems.Count != 0)
            {
                var item = queueItems.Dequeue();
                if (item == null)
                {
                    continue;
                }

                switch (item.Type)
                {
                    case JTokenType.Object:
                        // When the key is missing or is not an array, MapAction still runs with an
                        // empty sequence and its result is written, so the key gets added.
                        item[_key] = MapAction(GetArrayElements(item));
                        modified = true;
                        break;
                    case JTokenType.Array:
                        var arr = item as JArray ?? new JArray();
                        foreach (var subItem in arr)
                        {
                            if (subItem == null)
                            {
                                continue;
                            }

                            subItem[_key] = MapAction(GetArrayElements(subItem));
                            modified = true;
                        }

                        break;
                }
            }

            return modified;
        }

        private IEnumerable<JToken> GetArrayElements(JToken item)
        {
            var result = new List<JToken>();
            if (item == null || !TryGetArrayByKey(item, out var arr) || arr == null)
            {
                return result;
            }

            foreach (var element in arr)
            {
                // Elements are passed on as text, so [1, {"a":2}] reaches MapAction as "1" and the
                // object's JSON text.
                result.Add(element?.ToString());
            }

            return result;
        }

        private bool TryGetArrayByKey(JToken item, out JArray arr)
        {
            arr = null;
            // Indexing a value token by key throws in Json.NET; the catch turns that into false,
            // giving an empty element list.
            try
            {
                if (item?[_key] == null || item.Type.Equals(JTokenType.Null))
                {
                    return false;
                }

                arr = item[_key] as JArray;

                // True also when the value is not an array, JSON null included; arr is then null
                // and the caller checks it.
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        protected abstract JToken MapAction(IEnumerable<JToken> tokens);
    }
}
