using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Constants;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public abstract class Parser : IParser
    {
        /// <summary>
        /// The tokens are doubled characters so single angle brackets in templates are not read as
        /// expressions.
        /// </summary>
        public static string OpeningToken => "<<";

        public static string ClosingToken => ">>";

        /// <summary>
        /// Splits on a quote, optional whitespace, a comma, optional whitespace and a quote, so
        /// parameters take the form 'a', 'b'; the outer quotes are trimmed afterwards.
        /// </summary>
        public string ParamsSplitRegex => $"'(\\s)*,(\\s)*'";

        protected abstract string Regex { get; }

        /// <summary>
        /// Wraps and returns <paramref name="regexInput" /> in Regex's positive lookbehind syntax (i.e. wrap it in "(?&lt;=(" and "))").
        /// </summary>
        /// <param name="regexInput">The regex string to wrap in positive lookbehind</param>
        /// <returns>The wrapped string</returns>
        protected string PositiveLookBehind(string regexInput) => $"(?<=({regexInput}))";

        /// <summary>
        /// Wraps and returns <paramref name="regexInput" /> in Regex's positive lookahead syntax (i.e. wrap it in "(?=(" and "))").
        /// </summary>
        /// <param name="regexInput">The regex string to wrap in positive lookahead.</param>
        /// <returns>The wrapped string.</returns>
        protected string PositiveLookAhead(string regexInput) => $"(?=({regexInput}))";

        protected Parser()
        {
            // Every parser construction also resets the thread culture, not only the entry point
            // in ParsingExtensions.
            Culture.SetThreadCultureToUserCulture();
        }

        /// <summary>
        /// Returns whether or not the input string is a valid <see cref="Parser"/> expression.
        /// A string is a valid parser expression when it matches the <see cref="Regex"/>, which includes the
        /// tokens <see cref="OpeningToken"/> and <see cref="ClosingToken"/> (i.e. "(&lt;&lt;(a|b|c)&gt;&gt;)").
        /// </summary>
        /// <param name="input">The string to match against the input parser's <see cref="Regex"/>.</param>
        public bool ContainsExpression(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            // The regex is not anchored, so a match anywhere in the input counts as containing an
            // expression.
            return new Regex(Regex).IsMatch(input);
        }

        protected string[] ParseFunctionParams(string paramsString)
        {
            var regex = new Regex(ParamsSplitRegex, RegexOptions.ExplicitCapture);
            var split = regex.Split(paramsString);

            if (split == null)
            {
                return null;
            }

            var trimmed = split.Select(p => p.Trim('\''));

            // A lone parameter that is empty or whitespace after quote trimming is dropped, so "''"
            // yields an empty array.
            return trimmed == null ? null : trimmed.Where(p => split.Length > 1 || !string.IsNullOrWhiteSpace(p)).ToArray();
        }

        /// <summary>
        /// Gets the names of all the values of the enum representing the function operators.
        /// </summary>
        /// <typeparam name="T">The enum representing the operators.</typeparam>
        /// <returns>All the operators.</returns>
        public IEnumerable<string> GetFunctionOperators<T>()
        {
            var values = Enum.GetValues(typeof(T)).Cast<T>();
            return values.Select(e => e.ToString());
        }

        public string AnyOfOperatorsRegex<T>()
        {
            // Operator names are upper-cased for the pattern, and the regex is case-sensitive, so
            // "first" in a template does not match.
            return $"({string.Join("|", GetFunctionOperators<T>()).ToUpper()})";
        }

        /// <summary>
        /// Uses the opening and closing tokens to remove them from a string.
        /// </summary>
        /// <param name="exp">The string to remove the tokens from.</param>
        /// <returns>The string without any tokens.</returns>
        protected string RemoveTokens(string exp)
        {
            // Assumes exp begins and ends with the tokens; a string shorter than both tokens
            // together throws.
            var expression = exp.Substring(OpeningToken.Length, exp.Length - (OpeningToken.Length + ClosingToken.Length));
            return expression?.Trim();
        }
    }
}
