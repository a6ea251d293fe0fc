/*
 * Lowercases each text value with culture-independent rules before joining; the default separator
 * is a comma followed by a space.
 */
namespace Fenleno.ExtensionKit.Common.Functions.Text
{
	public class ToLowerInvariant : TextFunction
	{
		public ToLowerInvariant(string separator = ", ") : base(
			separator)
		{
		}

		public override string Modify(string input) {
			return input?.ToLowerInvariant() ?? string.Empty;
		}
	}
}
