/*
 * Evaluates a three-argument REGEX expression written between the parser's opening and closing
 * tokens, with each argument in single quotes: the input text, the pattern and a group index. Each
 * of the three lookaround patterns matches one argument by its position, requiring the other
 * arguments around it but leaving them out of the match. The unquoted values are passed to
 * Extract, and its result is returned. Blank arguments yield an empty string, and a non-numeric or
 * negative group index raises ArgumentException.
 */
using System;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.VAF.Common.Functions.Regex;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion
{
    public class RegexParser : AfterExpansionParser
    {
        /// <summary>
        /// One argument is optional whitespace, then a single-quoted run of any characters, then
        /// optional whitespace; that whitespace stays in each match and is trimmed later.
        /// </summary>
        protected string ElementRegex => @"(\s)*'.*'(\s)*";
        protected override string Regex =>
            Parser.OpeningToken + "REGEX\\(" + ElementRegex + "," + ElementRegex + "," + ElementRegex + "\\)" + Parser.ClosingToken;
        protected string InputTextRegex =>
            PositiveLookBehind(Parser.OpeningToken + "REGEX\\(") + ElementRegex +
                PositiveLookAhead("," + ElementRegex + "," + ElementRegex + "\\)" + Parser.ClosingToken);
        protected string PatternRegex =>
            PositiveLookBehind(Parser.OpeningToken + "REGEX\\(" + ElementRegex + ",") + ElementRegex +
                PositiveLookAhead("," + ElementRegex + "\\)" + Parser.ClosingToken);
        protected string GroupRegex =>
            PositiveLookBehind(Parser.OpeningToken + "REGEX\\(" + ElementRegex + "," + ElementRegex + ",") + ElementRegex +
                PositiveLookAhead("\\)" + Parser.ClosingToken);

        public override string ParseExpression(string expression)
        {
            expression = expression?.Trim();

            if (expression is null || !ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid Regex Parser expression.");
            }

            Match input = System.Text.RegularExpressions.Regex.Match(expression, InputTextRegex ?? string.Empty);
            Match pattern = System.Text.RegularExpressions.Regex.Match(expression, PatternRegex ?? string.Empty);
            Match group = System.Text.RegularExpressions.Regex.Match(expression, GroupRegex ?? string.Empty);

            if (!input.Success || !pattern.Success || !group.Success)
            {
                throw new ArgumentException($"String {expression} is not a valid Regex parser expression.");
            }

            // Whitespace is trimmed first so the quotes sit at the edges, and Trim('\'') then
            // removes every leading and trailing quote, so a matched value of  'abc123'  becomes
            // abc123.
            string inputText = input.Value.Trim().Trim('\'');
            string patternText = pattern.Value.Trim().Trim('\'');
            string groupText = group.Value.Trim().Trim('\'');

            if (string.IsNullOrWhiteSpace(inputText) || string.IsNullOrWhiteSpace(patternText) || string.IsNullOrWhiteSpace(groupText))
            {
                return string.Empty;
            }

            // The index is parsed only after the blank check, so a blank index returns an empty
            // string rather than an error.
            if (!int.TryParse(groupText, out int groupIndex))
            {
                throw new ArgumentException($"String {group} is not a valid regex group index.");
            }

            if (groupIndex < 0)
            {
                throw new ArgumentException($"Value {groupIndex} is not a valid regex group index. Group index must be an integer greater than or equal to zero.");
            }

            return new Extract(";", patternText, groupIndex).Modify(inputText);
        }
    }
}
