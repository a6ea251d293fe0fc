/*
 * String utilities: removing a prefix or suffix under a chosen comparison, splitting text into
 * trimmed parts, and reducing a bracket-quoted, possibly multi-part SQL column name to its last
 * bare part.
 */
namespace Fenleno.ExtensionKit.Common.Helpers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public static partial class StringHelpers
  {
    /// <summary>
    /// Removes the suffix only once, so "file.txt.txt" with ".txt" gives "file.txt". A null input
    /// or suffix leaves the input unchanged.
    /// </summary>
    public static string TrimEnd(
      this string input,
      string suffixToRemove,
      StringComparison comparisonType = StringComparison.CurrentCulture
    )
    {
      if (suffixToRemove != null && input != null && input.EndsWith(suffixToRemove, comparisonType))
      {
        return input.Substring(0, input.Length - suffixToRemove.Length);
      }

      return input;
    }

    public static string TrimStart(
      this string input,
      string prefixToRemove,
      StringComparison comparisonType = StringComparison.CurrentCulture
    )
    {
      if (prefixToRemove != null && input != null && input.StartsWith(prefixToRemove, comparisonType))
      {
        return input.Substring(prefixToRemove.Length);
      }

      return input;
    }

    /// <summary>
    /// Empty parts are dropped before trimming, so "a, ,b" split on ',' yields "a", "" and "b".
    /// Null or whitespace input gives an empty list.
    /// </summary>
    public static IEnumerable<string> SplitString(string input, char separator)
    {
      var output = new List<string>();

      if (string.IsNullOrWhiteSpace(input))
      {
        return output;
      }

      var inputParts = input.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
      string s;
      int i = 0;

      for (; i < inputParts.Length;)
      {
        s = inputParts[i];
        output.Add(s.Trim());

        i++;
      }

      return output;
    }

    public static string NormalizeSqlResultSetColumnName(
      this string value
    )
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return value;
      }

      // For "[dbo].[Col]" the last "].[" sits at index 4. Adding 2 keeps "[Col]", which the
      // bracket check below reduces to "Col".
      if (value.Contains("].["))
      {
        value = value.Substring(value.LastIndexOf("].[", StringComparison.Ordinal) + 2);
      }

      if (value.StartsWith("[")
        && value.EndsWith("]")
      )
      {
        value = value.Substring(1, value.Length - 2);
      }

      return value;
    }
  }
}
