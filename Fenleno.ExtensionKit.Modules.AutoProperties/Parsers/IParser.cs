/*
 * Base parser contract, extended by both rewrite interfaces: it reports whether input holds an
 * expression this parser handles.
 */
namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers
{
    public interface IParser
    {
        bool ContainsExpression(string input);
    }
}
