/*
 * Uppercases each text with invariant-culture rules, independent of the current culture; null
 * becomes empty.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
  public class ToUpperInvariant : TextFunction
  {
    public ToUpperInvariant(string separator)
      : base(separator)
    {
    }

    public override string Modify(string input) => input?.ToUpperInvariant() ?? string.Empty;
  }
}
