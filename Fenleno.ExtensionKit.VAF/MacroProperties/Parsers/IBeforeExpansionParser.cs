/*
 * Parser run before expansion, rewriting input using the given object.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public interface IBeforeExpansionParser : IParser
    {
        string ParseExpression(string input, ObjVerEx obj);
    }
}
