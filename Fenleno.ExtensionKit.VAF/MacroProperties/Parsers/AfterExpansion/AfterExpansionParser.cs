using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion
{
    public abstract class AfterExpansionParser : Parser, IAfterExpansionParser
    {
        public abstract string ParseExpression(string expression);

        /// <summary>
        /// Unquoted input is split on plain commas and trimmed. Quoted input is split on quoted-comma
        /// separators and is not trimmed. Either way empty entries are kept only when removeEmpty is
        /// false.
        /// </summary>
        protected static IEnumerable<string> GetFunctionParameters(string input, bool removeEmpty = true)
        {
            List<string> expandedProperties;

            if (!input.StartsWith("'") || !input.EndsWith("'"))
            {
                expandedProperties = input.Split(new[] { @"," }, System.StringSplitOptions.None)
                    .Where(s => !removeEmpty || !string.IsNullOrEmpty(s))
                    .Select(s => s.Trim()).ToList();
            }
            else
            {
                // The outer quotes are removed before splitting, so 'a','b' yields a and b. An
                // input of just one quote character makes the length negative and throws.
                expandedProperties = input.Substring(1, input.Length - 2)
                    .Split(new []{ @"','", @"', '", @"' , '", @"' ,'" }, System.StringSplitOptions.None)
                    .Where(s => !removeEmpty || !string.IsNullOrEmpty(s)).ToList();
            }

            return expandedProperties;
        }
    }
}
