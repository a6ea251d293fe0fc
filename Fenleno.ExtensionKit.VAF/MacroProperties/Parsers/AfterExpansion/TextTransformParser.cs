/*
 * Evaluates a text function written as an operator name followed by a parenthesised argument list
 * between the parser's tokens. ParseExpression matches the expression, maps the name onto Operator
 * and hands the argument text to Transform, which dispatches on the operator. The four case
 * operators strip one pair of outer quotes and delegate to the Text modifier classes. Concatenate
 * and Substring receive the still-quoted text and split it into arguments themselves. Any
 * exception raised while transforming is rethrown as ArgumentException naming the expression, with
 * the original as the inner exception.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.VAF.Common.Functions.Text;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion
{
    public class TextTransformParser : AfterExpansionParser
    {
        /// <summary>
        /// Group 1 is expected to capture the operator name and group 2 the whole argument text;
        /// the greedy (.*) runs to the last closing parenthesis before the closing token, so nested
        /// parentheses stay in the argument.
        /// </summary>
        protected override string Regex =>
            Parser.OpeningToken + this.AnyOfOperatorsRegex<Operator>() + "\\((.*)\\)" + Parser.ClosingToken;

        public override string ParseExpression(string expression)
        {
            expression = expression?.Trim();

            if (expression is null || !ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid TextTransformParser expression.");
            }

            GroupCollection param = new Regex(Regex ?? string.Empty).Match(expression).Groups;

            // Exactly three groups are expected: the whole match, the operator name and the
            // argument text.
            if (param.Count != 3)
            {
                throw new ArgumentException($"String {expression} is not a valid TextTransformParser expression.");
            }

            // Case is ignored, so substring and SUBSTRING both select Operator.Substring.
            if (!Enum.TryParse(param[1].Value, true, out Operator op))
            {
                throw new ArgumentException($"String {param[1].Value} is not a valid TextTransformParser operator.");
            }

            string input = param[2].Value.Trim();

            // A blank argument list returns an empty string without reaching Transform.
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            try
            {
                return Transform(op, input);
            }
            catch (Exception e)
            {
                throw new ArgumentException($"String {expression} is not a valid TextTransformParser expression.", e);
            }
        }

        public string Transform(Operator op, string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput))
            {
                return quotedInput;
            }

            string input = quotedInput;
            // Only one outer pair of quotes is removed, and only when both ends are quoted, so
            // 'abc' becomes abc while 'abc stays as it is.
            if (quotedInput.StartsWith("'") && quotedInput.EndsWith("'"))
            {
                input = quotedInput.Substring(1, quotedInput.Length - 2);
            }

            switch (op)
            {
                case Operator.ToUpper:
                    return new ToUpper(@", ").Modify(input);
                case Operator.ToLower:
                    return new ToLower(@", ").Modify(input);
                case Operator.ToUpperInvariant:
                    return new ToUpperInvariant(@", ").Modify(input);
                case Operator.ToLowerInvariant:
                    return new ToLowerInvariant(@", ").Modify(input);
                case Operator.Concatenate:
                    // Concatenate and Substring take quotedInput rather than input because their
                    // argument splitting depends on the outer quotes.
                    return Concatenate(quotedInput);
                case Operator.Substring:
                    return Substring(quotedInput);
            }
            throw new ArgumentException($"{op} is not a supported TextTransformParser operator.");
        }

        private string Concatenate(string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput))
            {
                return quotedInput;
            }

            // Empty entries are dropped and the rest are joined with nothing between them, so
            // 'ab','','cd' gives abcd and the unquoted ab, cd also gives abcd.
            var tokens = GetFunctionParameters(quotedInput);

            return string.Join(@"", tokens);
        }

        private string Substring(string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput) || 
                !quotedInput.StartsWith("'") || !quotedInput.EndsWith("'"))
            {
                throw new Exception("Invalid input.");
            }

            // Arguments are split on "','" with the spacing variants shown, and empty pieces after
            // the first are dropped. For example 'abcdef','2','3' gives tokens abcdef, 2 and 3.
            string[] tokens = quotedInput.Substring(1, quotedInput.Length - 2)
                .Split(new[] {@"','", @"', '", @"' , '", @"' ,'"}, StringSplitOptions.None)
                .Where((s, i) => i == 0 || !string.IsNullOrEmpty(s)).ToArray();

            // Only two or three arguments are accepted: the text, the start index and an optional
            // length.
            if (tokens.Length < 2)
            {
                throw new ArgumentException("Invalid number of parameters in SUBSTRING expression.");
            }

            if (tokens.Length > 3)
            {
                throw new ArgumentException("Invalid number of parameters in SUBSTRING expression.");
            }

            string str = tokens[0];
            if (str is null)
            {
                str = string.Empty;
            }

            if (!int.TryParse(tokens[1], out int startIndex))
            {
                throw new ArgumentException($"Invalid start index in SUBSTRING expression: {tokens[1]}");
            }

            if (startIndex < 0)
            {
                throw new ArgumentException($"Invalid start index in SUBSTRING expression: {startIndex}. Index must be greater than or equal to zero.");
            }

            // Without a third argument the length runs to the end of the text, so 'abcdef','2'
            // gives 6 - 2 = 4 characters, which is cdef.
            int defaultLen = str.Length - startIndex;
            int substringLen = defaultLen;

            if (tokens.Length == 3)
            {
                if (!int.TryParse(tokens[2], out substringLen))
                {
                    throw new ArgumentException($"Invalid end index in SUBSTRING expression: {tokens[2]}");
                }
            }

            // A length past the end is clamped, so 'abc','1','10' gives min(2, 10) = 2 and returns
            // bc. A start past the end makes the clamped value negative, as 'abc','5' gives -2,
            // and a negative length does the same; both are rejected below.
            substringLen = Math.Min(str.Length - startIndex, substringLen);

            if (substringLen < 0)
            {
                throw new ArgumentException($"Invalid length in SUBSTRING expression: {substringLen}. Substring length must be greater than or equal to zero.");
            }

            return str.Substring(startIndex, substringLen);
        }

        public enum Operator { ToUpper, ToLower, ToUpperInvariant, ToLowerInvariant, Concatenate, Substring }
    }
}
