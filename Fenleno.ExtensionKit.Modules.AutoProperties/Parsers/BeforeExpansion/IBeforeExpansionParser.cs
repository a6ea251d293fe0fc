/*
 * Declares a parser contract that rewrites an input string in the context of one object version.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion
{
    public interface IBeforeExpansionParser : IParser
    {
        string ParseExpression(string input, ObjVerEx obj);
    }
}
