/*
 * Base for expression parsers that recognize <<...>> tokens. Each subclass supplies its pattern
 * through Regex, and the shared helpers test input against that pattern, split quoted function
 * arguments, build operator alternations from enum members and strip the tokens. The regex is
 * rebuilt from the property on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers
{
    public abstract class Parser : IParser
    {
        protected abstract string Regex { get; }

        public static string OpeningToken => "<<";

        public static string ClosingToken => ">>";

        /// <summary>
        /// A separator is a closing quote, a comma with optional spaces around it, and an opening
        /// quote, so arguments are written as a quoted comma-separated list such as
        /// '\n','%PROPERTY_100%'.
        /// </summary>
        public string ParamsSplitRegex => @"'(\s)*,(\s)*'";

        /// <summary>
        /// These wrap a pattern in a zero-width lookbehind or lookahead, so it constrains a match
        /// without consuming text.
        /// </summary>
        protected string PositiveLookBehind(string regexInput)
        {
            return $"(?<=({regexInput}))";
        }

        protected string PositiveLookAhead(string regexInput)
        {
            return $"(?=({regexInput}))";
        }

        protected Parser()
        {
            Culture.SetThreadCultureToUserCulture();
        }


        public bool ContainsExpression(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            var r = new System.Text.RegularExpressions.Regex(this.Regex);
            
            return r.IsMatch(input);
        }

        protected string[] ParseFunctionParams(string paramsString)
        {
            // ExplicitCapture makes the whitespace groups non-capturing; otherwise Regex.Split
            // would insert the captured spaces into the result.
            var regex = new System.Text.RegularExpressions.Regex(this.ParamsSplitRegex, RegexOptions.ExplicitCapture);

            var split = regex.Split(paramsString);

            // After trimming quotes, a lone blank argument is dropped, so "" yields an empty
            // array. Blanks among several arguments are kept so that positions are preserved.
            return split?
                .Select(p => p.Trim('\''))?
                .Where(p => split.Length > 1 || !string.IsNullOrWhiteSpace(p))?
                .ToArray();
        }

        public IEnumerable<string> GetFunctionOperators<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(e => e.ToString());
        }

        public string AnyOfOperatorsRegex<T>()
        {
            // For example, First and Last become "(FIRST|LAST)".
            return "(" + string.Join("|", GetFunctionOperators<T>()).ToUpper() + ")";
        }

        protected string RemoveTokens(string exp)
        {
            // Drops the first two and last two characters without checking them, so the input must
            // already be trimmed and framed by the tokens. With fewer than four characters,
            // Substring throws.
            var t = exp.Substring(OpeningToken.Length, exp.Length - (OpeningToken.Length + ClosingToken.Length));

            return t?.Trim();
        }
    }
}
