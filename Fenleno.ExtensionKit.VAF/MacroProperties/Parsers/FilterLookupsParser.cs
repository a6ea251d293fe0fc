/*
 * Implements the FIRST and LAST lookup functions: the expression names an operator and a property
 * chain, the chain is expanded against the object into lookups, and the display value of the first
 * or last lookup is returned. A malformed expression or an unknown operator throws
 * ArgumentException, while missing parameters, an empty chain or no lookups yield an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public class FilterLookupsParser : BeforeExpansionParser
    {
        public enum Operators
        {
            First,
            Last
        }

        /// <summary>
        /// The code reads capture group 1 as the operator matched from the Operators names and
        /// group 2 as everything between the outermost brackets, because .* is greedy.
        /// </summary>
        protected override string Regex => OpeningToken + AnyOfOperatorsRegex<Operators>() + @"\((.*)\)" + ClosingToken;

        public FilterLookupsParser()
        {
        }

        public override string ParseExpression(string input, ObjVerEx obj)
        {
            string expression = input?.Trim();

            if (expression == null || !ContainsExpression(expression))
            {
                throw new ArgumentException($"String {input} is not a valid FilterLookupsParser experssion.");
            }

            Match match = new Regex(Regex).Match(expression);
            var groups = match?.Groups;
            if (groups == null || groups.Count != 3)
            {
                throw new ArgumentException($"String {input} is not a valid FilterLookupsParser experssion.");
            }

            // Parse operator
            if (!Enum.TryParse(groups[1].Value, true, out Operators op))
            {
                throw new ArgumentException($"String {groups[1].Value} is not a valid FilterLookupsParser operator.");
            }

            // Process Parsers
            string[] propParams = ParseFunctionParams(groups[2].Value);
            if (propParams == null || !propParams.Any())
            {
                return string.Empty;
            }

            var refPropChain = GetPropertyChainFromParams(propParams);
            if (refPropChain == null || !refPropChain.Any())
            {
                return string.Empty;
            }

            var lookupCol = obj.ExpandReferenceTreeChainAsLookups(refPropChain);

            // Execute
            if (lookupCol == null || !lookupCol.Any())
            {
                return string.Empty;
            }

            Lookup propValue = Function(op, lookupCol);
            
            return propValue?.DisplayValue ?? string.Empty;
        }

        /// <summary>
        /// Public so callers can apply an operator to a lookup list directly; null or empty input
        /// returns null, which ParseExpression turns into an empty string.
        /// </summary>
        public Lookup Function(Operators op, IEnumerable<Lookup> parameters)
        {
            if (parameters == null || !parameters.Any())
            {
                return null;
            }

            switch (op)
            {
                case Operators.First:
                    return parameters.First();
                case Operators.Last:
                    return parameters.Last();
                default:
                    throw new ArgumentException($"{op} is not a supported FilterLookupsParser operator.");
            }
        }
    }
}
