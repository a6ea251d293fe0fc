using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.MacroProperties;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.BeforeExpansion;
using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties
{
    public static class ParsingExtensions
    {
        /// <summary>
        /// Parses the input string using the provided parsers and expands any <see cref="MFExpressionMacroType"/> macros to actual values.
        /// </summary>
        /// <param name="obj">The Vault object containing the properties that the parsing should be based on.</param>
        /// <param name="input">The string to be parsed and expanded.</param>
        /// <param name="expressionType">The type of expression expansion to use.</param>
        /// <param name="beforeExpansionParsers">The parsers that will be applied to the string to parse and expand any expressions provided. Order matters - parsers are applied by starting at the top of the list and going down.</param>
        /// <param name="afterExpansionParsers">The parsers that will be applied to the string after it has been expanded. Order matters - parsers are applied by starting at the top of the list and going down.</param>
        /// <returns>The expanded string.</returns>
        public static string Parse(this ObjVerEx obj, string input, PropertyReferencingType expressionType, IEnumerable<IBeforeExpansionParser> beforeExpansionParsers = null, IEnumerable<IAfterExpansionParser> afterExpansionParsers = null)
        {
            // Switches the thread to the user's culture before any parsing or expansion, so values
            // formatted during expansion follow the user's locale.
            Culture.SetThreadCultureToUserCulture();

            // If there are no parsers, don't bother parsing at all.
            var preExpansionParsedValue = beforeExpansionParsers != null ? ParseAll(obj, input, beforeExpansionParsers) : input;

            // Stays the pre-parsed text when obj is null or the type is None, so expansion is
            // skipped but the after-expansion parsers still run.
            var parsedValue = preExpansionParsedValue;

            if (obj != null)
            {
                switch (expressionType)
                {
                    case PropertyReferencingType.None:
                        break;
                    case PropertyReferencingType.Complex:
                        // Complex referencing goes through placeholder expansion; Simple goes
                        // through property concatenation. Any other enum value leaves the text
                        // unexpanded.
                        parsedValue = obj.ExpandPlaceholderText(preExpansionParsedValue, true, false);
                        break;
                    case PropertyReferencingType.Simple:
                        parsedValue = obj.ExpandPropertyConcatenation(preExpansionParsedValue, null, null);
                        break;
                }
            }

            // If there are no post-parsers, just return what we have, trimmed.
            if (afterExpansionParsers == null)
            {
                return parsedValue != null ? parsedValue.Trim() : null;
            }

            // After-expansion parsers get no object: they work only on the already expanded text.
            var postExpansionParsedValue = ParseAll(null, parsedValue, afterExpansionParsers);

            // If we do parse something, return it.
            if (postExpansionParsedValue != null)
            {
                return postExpansionParsedValue.Trim();
            }

            return null;
        }

        /// <summary>
        /// Parses through the input expression - everything between the <see cref="Parser.OpeningToken"/> and <see cref="Parser.ClosingToken"/>.
        /// </summary>
        /// <param name="obj">The Vault object containing the properties that the parsing should be based on.</param>
        /// <param name="input">The input expression to be dynamically parsed.</param>
        /// <param name="parsers">The parsers to use to parse the input.</param>
        /// <returns>The input expression after it has been parsed <i>until no more changes can be made</i>.</returns>
        private static string ParseAll(ObjVerEx obj, string input, IEnumerable<IParser> parsers) 
        {
            // Repeats single passes until a pass changes nothing, so nested or newly produced
            // expressions are resolved. A parser whose output always differs from its input would
            // keep this loop running indefinitely.
            string parsedInput = input;

            var parsersList = parsers != null
                ? parsers.ToList()
                : null;

            do
            {
                input = parsedInput;
                parsedInput = ParseOnce(obj, input, parsersList);
            } while (parsedInput != input);

            return parsedInput;
        }

        /// <summary>
        /// Parses the input expression once. It does <i>not</i> continue to parse the input expression until no more changes can be made. If the expression uses nested formatting
        /// (e.g. including another <see cref="BeforeExpansionParser"/> inside an <see cref="FilterLookupsParser"/>), <see cref="ParseOnce"/> will be called on the output 
        /// to continue parsing the data.
        /// </summary>
        /// <param name="obj">The Vault object containing the properties that the parsing should be based on.</param>
        /// <param name="input">The input expression to be dynamically parsed.</param>
        /// <param name="parsers">The parsers to use to parse the input.</param>
        /// <returns>The input expression after it has been parsed once.</returns>
        private static string ParseOnce(ObjVerEx obj, string input, IEnumerable<IParser> parsers)
        {
            // Each pass resolves only one expression, the first opening token and the first
            // closing token after it, skipping expressions that no parser matches; the remaining
            // ones are left for the loop in ParseAll.
            while (input != null)
            {
                int openIndex = input.IndexOf(Parser.OpeningToken);

                if (openIndex < 0)
                {
                    return input;
                }

                int openEndIndex = openIndex + Parser.OpeningToken.Length;
                // Finds the first closing token anywhere in the string, not the one paired with
                // this opening token; for "<<A>><<B>>" both point into the first expression.
                int closingIndex = input.IndexOf(Parser.ClosingToken);

                // Also rejects an empty or one-character body, e.g. "<<>>" or "<<x>>", and a
                // missing closing token (index -1).
                if (openEndIndex >= closingIndex - 1)
                {
                    throw new Exception($"Closing token appears before opening token in input string {input}.");
                }

                // For "x<<FIRST(a)>>y", openEndIndex is 3 and closingIndex is 12, giving the body
                // "FIRST(a)".
                var nestedExpression = input.Substring(openEndIndex, closingIndex - openEndIndex);

                // Copy parsers into a new list to make it easier to work with more than one at a time.
                var parsersList = parsers != null
                    ? parsers.ToList()
                    : null;

                // Parsing the expression may reveal another nested statement. This will check for such a statement, and if it is found,
                // leaves the outermost expression for the next iteration of the parse loop.
                if (nestedExpression.Contains(Parser.OpeningToken))
                {
                    // This can't use RemoveTokens since the input string might contain the closing token inside of it.
                    var nestedInput = input.Substring(openEndIndex);
                    // Recurses on everything after the outer opening token, so the innermost
                    // expression is resolved first and the outer one waits for a later pass.
                    var parsedNestedInput = ParseOnce(obj, nestedInput, parsersList);
                    // Replace changes every occurrence of the tail, not only the one at this
                    // position.
                    var replacedInput = input.Replace(nestedInput, parsedNestedInput);

                    // Stopping when nothing changed keeps an inner expression that no parser
                    // matches from looping forever.
                    if (replacedInput == input)
                    {
                        return replacedInput;
                    }

                    input = replacedInput;
                    continue;
                }

                // Surround the expression in the tokens, if necessary.
                var fullExpression = Parser.OpeningToken + nestedExpression + Parser.ClosingToken;
                // The first closing token is taken as the end, so a closing token inside the
                // expression cuts it short.
                var parsedExpression = ParseExpression(obj, fullExpression, parsersList);
                if (parsedExpression == fullExpression)
                {
                    var restIndex = closingIndex + Parser.ClosingToken.Length;
                    return input.Substring(0, restIndex) + ParseOnce(obj, input.Substring(restIndex), parsersList);
                }
                // Every identical copy of the expression in the input is replaced with the same
                // result.
                return input.Replace(fullExpression, parsedExpression);
            }

            return null;
        }

        /// <summary>
        /// Parses the expression. The expression must be between <see cref="Parser.OpeningToken"/> and <see cref="Parser.ClosingToken"/>.
        /// </summary>
        /// <param name="obj">The Vault object containing the properties that the parsing should be based on.</param>
        /// <param name="expression">The expression to be parsed.</param>
        /// <param name="parsers">The parsers to use to parse the input.</param>
        /// <returns>The expanded string.</returns>
        private static string ParseExpression(ObjVerEx obj, string expression, IEnumerable<IParser> parsers)
        {
            var parsersList = parsers != null
                ? parsers.ToList()
                : null;

            // With no parsers the expression is returned unchanged, tokens included.
            if (parsersList == null || !parsersList.Any())
            {
                return expression;
            }

            if (expression == null || !expression.StartsWith(Parser.OpeningToken) || !expression.EndsWith(Parser.ClosingToken))
            {
                throw new ArgumentException($"String {expression} is not a valid parser expression.");
            }

            string parsedValue = expression;

            // Parser order decides the result: only the first parser whose pattern matches is
            // applied, even when later ones would match too.
            foreach (IParser parser in parsersList)
            {
                if (!parser.ContainsExpression(expression))
                {
                    continue;
                }

                // A parser that implements neither interface turns the expression into null.
                parsedValue = parser is IBeforeExpansionParser beforeExpansionParser
                    ? beforeExpansionParser.ParseExpression(expression, obj)
                    : parser is IAfterExpansionParser afterExpansionParser
                        ? afterExpansionParser.ParseExpression(expression)
                        : null;
                break;
            }

            return parsedValue;
        }
    }
}
