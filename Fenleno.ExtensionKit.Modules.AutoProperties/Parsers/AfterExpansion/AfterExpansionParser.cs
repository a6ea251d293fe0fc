using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    /// <summary>
    /// Base of the parsers applied to the text after placeholder expansion (the MacroProperties copy in Fenleno.ExtensionKit.VAF has
    /// another ParseExpression): the IAfterExpansionParser member the parsers of this folder override and the
    /// parameter splitting they call.
    /// </summary>
    public abstract class AfterExpansionParser : Parser, IAfterExpansionParser
    {
        public abstract string ParseExpression(AutoPropertyRule rule, string expression, Vault vault = null);

        /// <summary>
        /// The three parameters of a &lt;&lt;NAME('a','b','c')&gt;&gt; expression (empty ones kept); throws
        /// ArgumentException naming the parser when the expression is not one or has another count.
        /// </summary>
        protected string[] GetThreeFunctionParameters(string expression, string functionName, string parserName)
        {
            expression = expression?.Trim();
            if (expression is null || !ContainsExpression(expression))
                throw new System.ArgumentException($"String {expression} is not a valid {parserName} Parser expression.");

            string prefix = Parser.OpeningToken + functionName + "(";
            string postfix = Parser.OpeningToken + functionName + "()" + Parser.ClosingToken;
            expression = expression.Substring(prefix.Length, expression.Length - postfix.Length).Trim();

            string[] funcParams = GetFunctionParameters(expression, false)?.ToArray() ?? new string[0];
            if (funcParams.Length != 3)
                throw new System.ArgumentException($"String {expression} is not a valid {parserName} Parser expression.");
            return funcParams;
        }

        /// <summary>
        /// Splits a function's parameter text. Unquoted text is split on commas and trimmed; text in single
        /// quotes is split on the quoted-comma separators ('a','b'). Either way empty entries are kept only
        /// when removeEmpty is false.
        /// </summary>
        protected internal static IEnumerable<string> GetFunctionParameters(string input, bool removeEmpty = true)
        {
            if (input == null)
                return new List<string>();

            if (input.Length < 2 || !input.StartsWith("'") || !input.EndsWith("'"))
            {
                return input.Split(new[] { "," }, System.StringSplitOptions.None)
                    .Select(s => s.Trim())
                    .Where(s => !removeEmpty || !string.IsNullOrEmpty(s))
                    .ToList();
            }

            return input.Substring(1, input.Length - 2)
                .Split(new[] { "','", "', '", "' , '", "' ,'" }, System.StringSplitOptions.None)
                .Where(s => !removeEmpty || !string.IsNullOrEmpty(s))
                .ToList();
        }
    }
}
