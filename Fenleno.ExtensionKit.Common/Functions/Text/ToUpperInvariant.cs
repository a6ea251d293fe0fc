/*
 * Uppercases each text value with culture-independent rules, so the result does not depend on the
 * server's locale.
 */
namespace Fenleno.ExtensionKit.Common.Functions.Text
{
	public class ToUpperInvariant : TextFunction
	{
		public ToUpperInvariant(string separator = ", ") : base(
			separator)
		{
		}

		public override string Modify(string input) {
			return input?.ToUpperInvariant() ?? string.Empty;
		}
	}
}
