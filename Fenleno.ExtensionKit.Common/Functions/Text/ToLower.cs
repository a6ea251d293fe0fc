/*
 * Lowercases each text value using the current culture's rules before joining, and turns null into
 * an empty string.
 */
namespace Fenleno.ExtensionKit.Common.Functions.Text
{
	public class ToLower : TextFunction
	{
		public ToLower(string separator = ", ") : base(
			separator)
		{
		}

		public override string Modify(string input) {
			return input?.ToLower() ?? string.Empty;
		}
	}
}
