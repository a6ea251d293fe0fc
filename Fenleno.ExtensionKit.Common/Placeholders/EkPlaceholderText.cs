/*
 * Wraps the placeholder text type bound to CommonPlaceholderEnvironment, so templates can use its
 * extra commands, and adds conversions to and from string plus null-tolerant helpers. A null
 * string converts to a null instance. The helpers turn null values into empty text.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Placeholders
{
    public class EkPlaceholderText : PlaceholderTextEx<CommonPlaceholderEnvironment>
    {
        public EkPlaceholderText()
        { }

        public EkPlaceholderText(string template) : base(template)
        {
        }

        public static implicit operator EkPlaceholderText(string value)
        {
            return value != null ? new EkPlaceholderText(value) : null;
        }

        public static implicit operator string(EkPlaceholderText value)
        {
            // Casts to the generic base first so that the base's own string conversion supplies
            // the template text.
            return (string)(PlaceholderTextEx<CommonPlaceholderEnvironment>)value;
        }
    }

    public static class EkPlaceholderTextExtensions
    {
        public static string ToRawText(this EkPlaceholderText value)
        {
            if (value == null) return string.Empty;
            return value ?? string.Empty;
        }

        public static string ExpandTextSafe(this EkPlaceholderText value, ObjVerEx obj)
        {
            if (value == null) return string.Empty;
            // With no object there is nothing to expand against, so the unexpanded template is
            // returned.
            if (obj == null) return value.ToRawText();
            return value.ExpandText(obj);
        }

        public static IEnumerable<string> ToRawTexts(this IEnumerable<EkPlaceholderText> values)
        {
            return values?
                .Where(v => v != null)
                .Select(v => v.ToRawText())
                .ToList() ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Unlike ToRawTexts, this drops results that expand to empty or whitespace; a null
        /// sequence yields an empty one.
        /// </summary>
        public static IEnumerable<string> ExpandTextsSafe(this IEnumerable<EkPlaceholderText> values, ObjVerEx obj)
        {
            return values?
                .Where(v => v != null)
                .Select(v => v.ExpandTextSafe(obj))
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .ToList() ?? Enumerable.Empty<string>();
        }
    }


}
