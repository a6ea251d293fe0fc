/*
 * Uppercases each text value using the current culture's rules, and turns null into an empty
 * string.
 */
namespace Fenleno.ExtensionKit.Common.Functions.Text
{
	public class ToUpper : TextFunction
	{
		public ToUpper(string separator = ", ") : base(
			separator)
		{
		}

		public override string Modify(string input) {
			return input?.ToUpper() ?? string.Empty;
		}
	}
}
