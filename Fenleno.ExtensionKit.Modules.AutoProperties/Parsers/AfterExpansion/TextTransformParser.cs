/*
 * Applies one named text operation, written as Operator(arguments) between the parser's tokens,
 * and returns the resulting text. ParseExpression reads the operator name case-insensitively into
 * the Operator enum, takes the argument text, and passes both to the public Transform, which
 * dispatches to one helper per operation. Any exception from a helper is rethrown as an
 * ArgumentException carrying the original. Each helper parses its own comma-separated quoted
 * arguments: Replace and TransformText return the input unchanged on a wrong argument count, while
 * Substring throws.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Unidecode.NET;
using Fenleno.ExtensionKit.Common.Functions.Text;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    public class TextTransformParser : AfterExpansionParser
    {
        public enum Operator
        {
            ToUpper,
            ToLower,
            ToUpperInvariant,
            ToLowerInvariant,
            Concatenate,
            Substring,
            Replace
        }

        /// <summary>
        /// Because .* is greedy, the capture runs to the last ) before the closing token, so
        /// arguments may contain parentheses.
        /// </summary>
        protected override string Regex => 
            Parser.OpeningToken + 
            AnyOfOperatorsRegex<Operator>() + @"\((.*)\)" +
            Parser.ClosingToken;

        public override string ParseExpression(AutoPropertyRule rule, string expression, MFilesAPI.Vault vault = null)
        {
            var exp = expression?.Trim();

            if (exp == null || !ContainsExpression(exp))
            {
                throw new ArgumentException(
                    "String " + expression + " is not a valid TextTransformParser expression.");
            }
            var matchGroups = System.Text.RegularExpressions.Regex.Match(exp, Regex ?? string.Empty).Groups;
            
            // Group 1 is read as the operator name and group 2 as the arguments, so the pattern
            // must yield exactly three groups counting the whole match.
            if (matchGroups.Count != 3)
            {
                throw new ArgumentException(
                    "String " + expression + " is not a valid TextTransformParser expression.");
            }

            if (!Enum.TryParse(matchGroups[1].Value, true, out Operator op))
            {
                throw new ArgumentException(
                    "String " + matchGroups[1].Value + " is not a valid TextTransformParser operator.");
            }

            var input = matchGroups[2].Value.Trim();

            // Blank arguments return the trimmed, and therefore empty, string without running any
            // operation.
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            try
            {
                return Transform(op, input);
            }
            catch (Exception e)
            {
                throw new ArgumentException(
                    "String " + expression + " is not a valid TextTransformParser expression.", e);
            }
        }

        public string Transform(Operator op, string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput))
            {
                return quotedInput;
            }

            switch (op)
            {
                case Operator.ToUpper:
                case Operator.ToLower:
                case Operator.ToUpperInvariant:
                case Operator.ToLowerInvariant:
                    return TransformText(op, quotedInput);

                case Operator.Concatenate:
                    return Concatenate(quotedInput);

                case Operator.Substring:
                    return Substring(quotedInput);

                case Operator.Replace:
                    return Replace(quotedInput);

                default:
                    throw new ArgumentException(
                        $"{op} is not a supported TextTransformParser operator.");
            }
        }

        /// <summary>
        /// Expects three comma-separated quoted values: the text, the part to find and its
        /// replacement, e.g. 'a-b', '-', '_' gives a_b. Each token loses its first and last
        /// character unchecked. Any other count, including one caused by a comma inside a value,
        /// returns the input unchanged. An empty search part such as '' makes string.Replace throw,
        /// which ParseExpression wraps.
        /// </summary>
        private string Replace(string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput))
            {
                return quotedInput;
            }

            var tokens = quotedInput
                .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => !string.IsNullOrEmpty(s))
                .Select(s => s.Trim())
                .ToList();

            if (tokens.Count != 3)
            {
                return quotedInput;
            }

            var input = tokens[0].Substring(1, tokens[0].Length - 2);
            var replacePart = tokens[1].Substring(1, tokens[1].Length - 2);
            var withPart = tokens[2].Substring(1, tokens[2].Length - 2);
            return input.Replace(replacePart, withPart);
        }

        private string TransformText(Operator op, string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput))
            {
                return quotedInput;
            }

            // Splits only on commas followed by an even number of quotes up to the end, that is,
            // commas outside quoted values.
            var tokens = System.Text.RegularExpressions.Regex
                .Split(quotedInput, ",(?=(?:[^']*'[^']*')*[^']*$)")
                .Where(s => !string.IsNullOrEmpty(s))
                .Select(s => s.Trim())
                .ToList();

            string input;
            string transformed;
            switch (tokens.Count)
            {
                case 1:
                    input = quotedInput;
                    if (quotedInput.StartsWith("'") && quotedInput.EndsWith("'"))
                    {
                        input = quotedInput.Substring(1, quotedInput.Length - 2);
                    }

                    return TransformWithOperator(op, input);

                // Two arguments are quoted text and a flag, and only the exact flag 1 also runs
                // Unidecode to transliterate to ASCII. For example, ToUpper on 'čaj', 1 gives ČAJ
                // and then CAJ. Any other argument count returns the input as given.
                case 2:
                    input = tokens[0].Substring(1, tokens[0].Length - 2);
                    var stripPart = tokens[1] == "1";

                    transformed = TransformWithOperator(op, input);

                    if (!stripPart)
                    {
                        return transformed;
                    }

                    return transformed.Unidecode();

                default:
                    return quotedInput;
            }
        }

        /// <summary>
        /// Only the four case operators are handled; TransformText, the only caller, is reached
        /// just for those.
        /// </summary>
        private string TransformWithOperator(Operator op, string input)
        {
            switch (op)
            {
                case Operator.ToUpper:
                    return new ToUpper(", ").Modify(input);

                case Operator.ToLower:
                    return new ToLower(", ").Modify(input);

                case Operator.ToUpperInvariant:
                    return new ToUpperInvariant(", ").Modify(input);

                case Operator.ToLowerInvariant:
                    return new ToLowerInvariant(", ").Modify(input);

                default:
                    throw new ArgumentException(
                        $"{op} is not a supported TextTransformParser operator.");
            }
        }

        /// <summary>
        /// Splitting into parameters is left to the base GetFunctionParameters, and the pieces are
        /// joined with no separator.
        /// </summary>
        private string Concatenate(string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput))
            {
                return quotedInput;
            }

            var tokens = GetFunctionParameters(quotedInput, true);

            return string.Join("", tokens);
        }

        /// <summary>
        /// Takes text, a start index and an optional length inside one outer pair of quotes, e.g.
        /// 'Hello', '1', '3'. Removing the outer quotes and splitting on quote-comma-quote, with or
        /// without one space on either side of the comma, yields Hello, 1 and 3.
        /// </summary>
        private string Substring(string quotedInput)
        {
            if (string.IsNullOrWhiteSpace(quotedInput) || !quotedInput.StartsWith("'") || !quotedInput.EndsWith("'"))
            {
                throw new ArgumentException("Invalid input.");
            }

            var innerInput = quotedInput.Substring(1, quotedInput.Length - 2);
            // The first token is kept even when empty so the text stays at index 0; later empty
            // tokens are dropped.
            var tokens = innerInput
                .Split(new[] { "','", "', '", "' , '", "' ,'" }, StringSplitOptions.None)
                .Where((s, i) => i == 0 || !string.IsNullOrEmpty(s))
                .ToArray();

            switch (tokens.Length)
            {
                case 2:
                case 3:
                    {
                        var startPart = tokens[0] ?? string.Empty;
                        if (!int.TryParse(tokens[1], out var start))
                        {
                            throw new ArgumentException(
                                "Invalid start index in SUBSTRING expression: " + tokens[1]);
                        }
                        if (start < 0)
                        {
                            throw new ArgumentException(
                                $"Invalid start index in SUBSTRING expression: {start}. Index " +
                                $"must be greater than or equal to zero.");
                        }

                        // end holds a length, not an index. By default it is the length remaining
                        // after start, e.g. 5 - 2 = 3 for Hello from 2, giving llo.
                        var end = startPart.Length - start;

                        if (tokens.Length == 3)
                        {
                            if (!int.TryParse(tokens[2], out end))
                            {
                                throw new ArgumentException(
                                    "Invalid end index in SUBSTRING expression: " + tokens[2]);
                            }
                        }

                        // A given length is capped at the remaining text, so Hello, 1, 10 gives
                        // ello. A start past the end makes the remaining length negative, e.g. 5 -
                        // 7 = -2, and the check below throws.
                        end = Math.Min(startPart.Length - start, end);

                        if (end < 0)
                        {
                            throw new ArgumentException(
                                $"Invalid length in SUBSTRING expression: {end}. Substring length " +
                                $"must be greater than or equal to zero.");
                        }

                        return startPart.Substring(start, end);
                    }

                default:
                    throw new ArgumentException(
                        "Invalid number of parameters in SUBSTRING expression.");
            }
        }
    }
}
