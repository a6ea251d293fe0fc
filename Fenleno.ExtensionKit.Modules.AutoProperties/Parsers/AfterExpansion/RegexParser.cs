using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Common.Functions.Regex;
using Fenleno.ExtensionKit.Common.Functions.Text;
using System;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{

    /// <summary>
    /// Parser used for text functions in the form [REGEX(input;find;matchNumber;groupNumber)]
    /// </summary>
    public class RegexParser : AfterExpansionParser
    {

        #region Properties

        /// <summary>
        /// Return REGEX function name
        /// </summary>
        protected string FunctionName
        {
            get
            {
                return "REGEX";
            }
        }

        /// <summary>
        /// Return REGEX function regex
        /// </summary>
        protected override string Regex
        {
            get
            {
                // This pattern has no capturing groups. Its only purpose is to recognise the
                // expression, and the body is split by hand below.
                return OpeningToken + FunctionName + "\\(.*\\)" + ClosingToken;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Use parser for specified operator in specified parameter
        /// </summary>
        /// <param name="rule">Rule</param>
        /// <param name="expression">Expression to parse</param>
        /// <param name="vault">M-Files vault reference</param>
        public override string ParseExpression(AutoPropertyRule rule, string expression, MFilesAPI.Vault vault = null)
        {
            // Verify and use expression
            var str = expression == null ? null : expression.Trim();
            // The expression must start with the opening token followed by "REGEX(" and end with
            // ")" followed by the closing token, because the substring below assumes both.
            if (str == null || !ContainsExpression(str)) throw new ArgumentException($"String {expression} is not a valid Regex Parser expression.");

            // Remove parser key and parenthesis
            var key = $"{OpeningToken}{FunctionName}(";
            // The suffix length equals the key length plus the length of ")" and the closing
            // token. Subtracting it from the total leaves just the parameter text.
            var suffix = $"{OpeningToken}{FunctionName}()" + ClosingToken;
            // Substring throws ArgumentOutOfRangeException if the trimmed string is shorter than
            // the suffix.
            str = str.Substring(key.Length, str.Length - suffix.Length).Trim();

            // Verify and parse expression
            if (!str.StartsWith("'") || !str.EndsWith("'")) throw new ArgumentException($"String {expression} is not a valid Regex expression.");
            // At least the input text and the find pattern are required. Fewer than two parameters
            // throw.
            var strParams = AfterExpansionParser.GetFunctionParameters(str, false)?.ToArray() ?? new string[0];
            if (strParams.Length < 2) throw new ArgumentException($"String {expression} is not a valid Regex expression.");
            var input = strParams[0];
            var find = strParams[1];
            // The match and group numbers both default to "0" when omitted.
            var matchStr = strParams.Length >= 3 ? strParams[2] : "0";
            var groupStr = strParams.Length >= 4 ? strParams[3] : "0";

            // Bail if empty input or find regex
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(find)) return string.Empty;

            // Verify match number
            if (!int.TryParse(matchStr, out var matchNo))
                throw new ArgumentException($"String {matchStr} is not a valid regex match number index.");

            // Verify group word index
            if (!int.TryParse(groupStr, out var groupNo)) throw new ArgumentException($"String {groupStr} is not a valid regex group index.");

            // Bail if match number less than zero
            if (matchNo < 0)
                throw new ArgumentException(
                    $"Value {matchNo} is not a valid regex match index. Match index must be an integer greater than or equal to zero.");

            // Bail if group number less than zero
            if (groupNo < 0)
                throw new ArgumentException(
                    $"Value {groupNo} is not a valid regex group index. Group index must be an integer greater than or equal to zero.");

            // Perform regex
            return new Common.Functions.Regex.Extract(";", find, matchNo, groupNo, 0).Modify(input);
        }

        #endregion

    }

}
