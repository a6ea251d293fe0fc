/*
 * Turns a sequence of strings into one string according to an ArrayToTextBehavior: it joins all
 * items with the separator, or takes the first or the last item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Config.Integrations
{
    public static class ArrayToTextBehaviorExtensions
    {
        public static string ApplyArrayToTextBehavior(this IEnumerable<string> items, ArrayToTextBehavior behavior, string separator)
        {
            switch (behavior)
            {
                case ArrayToTextBehavior.Concatenate:
                    if (items != null)
                        return string.Join(separator, items);
                    break;
                case ArrayToTextBehavior.TakeFirst:
                    if (items != null)
                        return items.FirstOrDefault();
                    break;
                case ArrayToTextBehavior.TakeLast:
                    if (items != null)
                        return items.LastOrDefault();
                    break;
            }

            // Reached for a null sequence or an unmatched behavior. An empty sequence gives ""
            // when concatenated and null for first or last.
            return null;
        }

    }
}
