/*
 * Joins input texts unchanged through the separator, turning null entries into empty strings.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
    public class Concatenate : TextFunction
    {
      public Concatenate(string separator)
        : base(separator)
      {
      }

      public override string Modify(string input) => input ?? string.Empty;
    }
}
