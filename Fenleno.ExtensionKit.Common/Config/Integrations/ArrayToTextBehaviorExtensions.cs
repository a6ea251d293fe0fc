/*
 * Turns a sequence of strings into one text value, chosen by an ArrayToTextBehavior: the items
 * joined with a separator, the first item, the last item, or a compact JSON array. In JSON mode,
 * items that parse as JSON objects or arrays are embedded as structure, and all other items become
 * strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    public static class ArrayToTextBehaviorExtensions
    {
        public static string ApplyArrayToTextBehavior(this IEnumerable<string> items, ArrayToTextBehavior behavior, string separator)
        {
            switch (behavior)
            {
                case ArrayToTextBehavior.Concatenate:
                    // A null sequence gives null, and an empty sequence gives an empty string.
                    return items != null ? string.Join(separator, items) : null;
                case ArrayToTextBehavior.TakeFirst:
                    // An empty sequence gives null here, just as a null one does.
                    return items?.FirstOrDefault();
                case ArrayToTextBehavior.TakeLast:
                    return items?.LastOrDefault();
                case ArrayToTextBehavior.Json:
                    // One JSON array; items that are JSON themselves are embedded as they are, others as strings.
                    return items == null ? null : new Newtonsoft.Json.Linq.JArray(items.Select(ToJsonToken)).ToString(Newtonsoft.Json.Formatting.None);
                // Any behavior value not listed above yields null.
                default:
                    return null;
            }
        }

        private static Newtonsoft.Json.Linq.JToken ToJsonToken(string item)
        {
            var text = item?.Trim();
            // Only trimmed text starting with '{' or '[' is parsed, so " [1,2]" nests as an array
            // while "42" stays the string "42".
            if (text != null && (text.StartsWith("{") || text.StartsWith("[")))
                try { return Newtonsoft.Json.Linq.JToken.Parse(text); } catch (Newtonsoft.Json.JsonException) { }
            // A failed parse lands here with the untrimmed text, and a null item becomes JSON
            // null.
            return new Newtonsoft.Json.Linq.JValue(item);
        }
    }
}
