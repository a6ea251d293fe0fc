/*
 * Base for regex text functions; it passes the join separator on to TextFunction unchanged.
 */
using Fenleno.ExtensionKit.Common.Functions.Text;

namespace Fenleno.ExtensionKit.Common.Functions.Regex
{
	public abstract class RegexFunction : TextFunction
	{
		protected RegexFunction(string separator) : base(separator) { }
	}
}
