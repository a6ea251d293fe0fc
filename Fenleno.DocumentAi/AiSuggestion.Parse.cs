using System;
using System.Globalization;
using Fenleno.DocumentAi.Constants;

namespace Fenleno.DocumentAi;

// ParseString, which Create calls to fill StringValue.
public partial class AiSuggestion
{
    /// <summary>
    /// Text form of a suggested value, culture-invariant: dates in TermsConstants.DateTimeFormat,
    /// numbers with a dot, null for null.
    /// </summary>
    private static string? ParseString<T>(T value)
    {
        switch (value)
        {
            case null:
                return null;
            case string s:
                return s;
            case DateTime dt:
                return dt.ToString(TermsConstants.DateTimeFormat, CultureInfo.InvariantCulture);
            case DateTimeOffset dto:
                return dto.DateTime.ToString(TermsConstants.DateTimeFormat, CultureInfo.InvariantCulture);
            case TimeSpan ts:
                return ts.ToString("c", CultureInfo.InvariantCulture);
            case bool b:
                return b ? "true" : "false";
            case IFormattable formattable:
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString();
        }
    }
}
