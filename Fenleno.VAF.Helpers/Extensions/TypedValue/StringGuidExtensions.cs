// The GUID test that TypedValueCreate calls on an ID or GUID text (idOrGuid.IsValidGuid()).
using System;

namespace Fenleno.VAF.Helpers.Extensions.TypedValue
{
    internal static class StringGuidExtensions
    {
        /// <summary>True when the text (surrounding blanks ignored) parses as a GUID, with or without braces.</summary>
        internal static bool IsValidGuid(this string value) => Guid.TryParse(value?.Trim(), out _);
    }
}
