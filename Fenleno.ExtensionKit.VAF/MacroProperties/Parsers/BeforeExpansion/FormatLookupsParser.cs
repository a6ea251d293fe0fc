/*
 * Evaluates a FORMATLOOKUPS expression against an M-Files object version before property
 * expansion. The first argument is a separator and the remaining arguments name a chain of
 * properties. The object expands that chain into strings through
 * ExpandReferenceTreeChainAsStrings, and the strings are joined with the separator.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.BeforeExpansion
{
    public class FormatLookupsParser : BeforeExpansionParser
    {
        protected override string Regex => Parser.OpeningToken + "FORMATLOOKUPS\\((.*)\\)" + Parser.ClosingToken;

        public override string ParseExpression(string expression, ObjVerEx obj)
        {
            expression = expression?.Trim();

            if (expression is null || !ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid FormatLookups expression.");
            }

            var match = new Regex(Regex).Match(expression);

            var param = match?.Groups;

            if (param is null || param.Count != 2)
            {
                throw new ArgumentException($"String {expression} is not a valid FormatLookups expression.");
            }

            string[] rawParams = ParseFunctionParams(param[1].Value);

            if (rawParams is null || !rawParams.Any())
            {
                throw new ArgumentException($"Separator and at least one property parameter must be specified in FormatLookups expression.");
            }

            // Regex.Unescape turns escape sequences in the separator into real characters, so a
            // separator written as \n puts each value on its own line.
            string separator = System.Text.RegularExpressions.Regex.Unescape(rawParams[0]);
            IEnumerable<string> propertyChain = GetPropertyChainFromParams(rawParams.Skip(1));

            List<string> expandedProperties = obj.ExpandReferenceTreeChainAsStrings(propertyChain);

            // A null expansion is treated as an error, whereas an empty list joins to an empty
            // string.
            if (expandedProperties is null)
            {
                throw new ArgumentException($"Invalid parameters in FormatLookups expression.");
            }

            return string.Join(separator, expandedProperties);
        }
    }
}
