/*
 * Formats a parameter dictionary for log messages and tests whether it holds any real value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExcelIntegration.Sql
{
  public static class Helpers
  {
    public static string ToPrettyString(this Dictionary<string, object> parameters)
    {
      string separator = ", ";
      // For example, {a=1, b=null} gives "( a=1, b= )", and a null dictionary gives "(  )".
      string pairsString = string.Join(separator, parameters?.Select(p => $"{p.Key}={p.Value}") ?? new string[]{});
      return $"( {pairsString} )";
    }

    /// <summary>
    /// A null dictionary counts as containing data. An empty dictionary, or one whose values are
    /// all null or DBNull, returns false.
    /// </summary>
    public static bool ContainsData(this Dictionary<string, object> parameters) 
    {
      if (parameters == null)
        return true;
      foreach (var param in parameters.Values)
      {
        if (param != null && !(param is System.DBNull))
          return true;
      }
      return false;
    }
  }
}
