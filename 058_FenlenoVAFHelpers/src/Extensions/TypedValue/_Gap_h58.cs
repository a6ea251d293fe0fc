// Gap (h58): TypedValueCreate calls idOrGuid.IsValidGuid(), an extension that stands nowhere in this program
// (its namespace Fenleno.VAF.Helpers.Extensions.String is imported by ConvertFromNetType but holds no type).
using System;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    internal static class StringGuidExtensions
    {
        /// <summary>True when the text (surrounding blanks ignored) parses as a GUID, with or without braces.</summary>
        internal static bool IsValidGuid(this string value) => Guid.TryParse(value?.Trim(), out _);
    }
}
