/*
 * Uppercases each text with current-culture rules; null becomes an empty string.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
  public class ToUpper : TextFunction
  {
    public ToUpper(string separator)
      : base(separator)
    {
    }

    public override string Modify(string input) => input?.ToUpper() ?? string.Empty;
  }
}
