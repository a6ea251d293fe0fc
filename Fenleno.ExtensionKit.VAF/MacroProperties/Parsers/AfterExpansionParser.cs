/*
 * Abstract parser that leaves ParseExpression, which maps one expression string to another, to
 * subclasses.
 */
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public abstract class AfterExpansionParser : Parser, IAfterExpansionParser
    {
        public abstract string ParseExpression(string expression);
    }
}
