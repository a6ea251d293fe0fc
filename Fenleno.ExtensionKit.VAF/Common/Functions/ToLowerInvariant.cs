/*
 * Lowercases each text with invariant-culture rules, independent of the current culture; null
 * becomes empty.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
  public class ToLowerInvariant : TextFunction
  {
    public ToLowerInvariant(string separator)
      : base(separator)
    {
    }

    public override string Modify(string input) => input?.ToLowerInvariant() ?? string.Empty;
  }
}
