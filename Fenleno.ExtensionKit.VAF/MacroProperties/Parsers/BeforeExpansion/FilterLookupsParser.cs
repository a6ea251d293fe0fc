/*
 * Resolves a FIRST or LAST function expression by following a property chain from the given object
 * to lookups and returning the display value of the first or last one. ParseExpression checks the
 * expression against the regex, then reads the operator and the quoted parameters. It builds the
 * chain with the base class helpers, expands it on the object and hands the lookups to Function.
 * An empty result at any step yields an empty string rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI.Extensions;
using Fenleno.VAF.Helpers.Extensions;

using Lookup = MFilesAPI.Lookup;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.BeforeExpansion
{
    public class FilterLookupsParser : BeforeExpansionParser
    {
        public enum Operators
        {
            First,
            Last
        }

        /// <summary>
        /// Matches e.g. "&lt;&lt;FIRST('%PROPERTY_1%.%PROPERTY_2%')&gt;&gt;"; operator names are
        /// uppercased in the pattern, so the match itself is case-sensitive even though the enum
        /// parse below ignores case.
        /// </summary>
        protected override string Regex => $"{OpeningToken}{AnyOfOperatorsRegex<Operators>()}\\((.*)\\){ClosingToken}";

        public override string ParseExpression(string input, ObjVerEx obj)
        {
            string expression = input?.Trim();

            if (expression == null || !ContainsExpression(expression))
            {
                throw new ArgumentException($"String {input} is not a valid FilterLookupsParser expression.");
            }

            var regex = new System.Text.RegularExpressions.Regex(Regex);
            var groups = regex.Match(expression)?.Groups;

            // Group 0 is the whole match, group 1 the operator and group 2 the text between the
            // parentheses.
            if (groups == null || groups.Count != 3)
            {
                throw new ArgumentException($"String {input} is not a valid FilterLookupsParser expression.");
            }

            if (!Enum.TryParse(groups[1].Value, true, out Operators op))
            {
                throw new ArgumentException($"String {groups[1].Value} is not a valid FilterLookupsParser operator.");
            }

            // Parameters are split on quote-comma-quote and stripped of quotes, so "'a', 'b'"
            // gives "a" and "b".
            var parameters = ParseFunctionParams(groups[2].Value);

            if (parameters == null || !parameters.Any())
            {
                return string.Empty;
            }

            var chainFromParams = GetPropertyChainFromParams(parameters);
            var propChain = chainFromParams != null ? chainFromParams.ToList() : null;

            propChain = propChain ?? new List<string>();

            if (!propChain.Any())
            {
                return string.Empty;
            }

            var lookups = obj.ExpandReferenceTreeChainAsLookups(propChain);

            if (lookups == null || !lookups.Any())
            {
                return string.Empty;
            }

            var val = Function(op, lookups);

            return val?.DisplayValue ?? string.Empty;
        }

        public Lookup Function(Operators op, IEnumerable<Lookup> parameters)
        {
            var parameterList = parameters != null
                ? parameters.ToList()
                : null;

            parameterList = parameterList ?? new List<Lookup>();

            var hasParams = parameterList.Any();

            if (!hasParams)
            {
                return null;
            }

            switch (op)
            {
                case Operators.First:
                {
                    return parameterList.First();
                }
                case Operators.Last:
                {
                    return parameterList.Last();
                }
            }

            // Reached only for values outside the enum, such as a cast integer.
            throw new ArgumentException($"{op} is not a supported FilterLookupsParser operator.");
        }
    }
}
