/*
 * Adds nothing to TextFunction; its constructor only forwards the separator.
 */
using Fenleno.ExtensionKit.VAF.Common.Functions.Text;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Regex
{
    public abstract class RegexFunction : TextFunction
    {
        protected RegexFunction(string separator) : base(separator)
        {
        }
    }
}
