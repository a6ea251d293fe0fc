/*
 * Declares a parser contract that rewrites an expression using its auto property rule, with the
 * vault optional and null by default.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    public interface IAfterExpansionParser : IParser
    {
        string ParseExpression(AutoPropertyRule rule, string expression, Vault vault = null);
    }
}
