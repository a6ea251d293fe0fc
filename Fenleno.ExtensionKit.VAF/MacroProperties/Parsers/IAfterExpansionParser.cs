/*
 * Parser run after expansion, rewriting an input string with no object context.
 */
namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public interface IAfterExpansionParser : IParser
    {
        string ParseExpression(string input);
    }
}
