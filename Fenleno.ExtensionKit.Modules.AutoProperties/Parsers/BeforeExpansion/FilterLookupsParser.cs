/*
 * Evaluates <<FIRST(...)>> and <<LAST(...)>> expressions. The first argument is a property chain,
 * which is expanded from the object into lookups, and the display value of the first or last
 * lookup is returned. Missing arguments or an empty expansion give an empty string, while
 * malformed expressions and unknown operators throw ArgumentException.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion
{
    public class FilterLookupsParser : BeforeExpansionParser
    {
        /// <summary>
        /// AnyOfOperatorsRegex upper-cases the operator names and the pattern is case-sensitive, so
        /// only FIRST and LAST match. The second group captures everything between the outer
        /// parentheses.
        /// </summary>
        protected override string Regex => OpeningToken + this.AnyOfOperatorsRegex<Operators>() + @"\((.*)\)" + ClosingToken;

        public enum Operators
        {
            First,
            Last
        }

        public override string ParseExpression(string input, ObjVerEx obj)
        {
            input = input?.Trim();

            if (!ContainsExpression(input))
            {
                throw new ArgumentException($"String {input} is not a valid FilterLookupsParser expression.");
            }

            var match = new Regex(Regex).Match(input);

            var groups = match?.Groups;

            // Expects group 0 plus the operator group and the argument group.
            if (groups == null || groups.Count != 3)
            {
                throw new ArgumentException($"String {input} is not a valid FilterLookupsParser expression.");
            }

            // The case-insensitive parse maps the upper-case text back to the mixed-case enum
            // members.
            var parsed = Enum.TryParse(groups[1].Value, true, out Operators op);

            if (!parsed)
            {
                throw new ArgumentException($"String {groups[1].Value} is not a valid FilterLookupsParser operator.");
            }

            var @params = ParseFunctionParams(groups[2].Value);

            if (@params == null || !@params.Any())
            {
                return string.Empty;
            }

            // Only the first argument is used. For example, <<LAST('%PROPERTY_100%')>> expands
            // that chain and returns the last lookup's display value.
            var propValues = PropertyExpansionExtensions.ExpandReferenceTreeChainAsLookups(obj, new string[] { @params[0] });

            if (propValues == null || !propValues.Any())
            {
                return string.Empty;
            }

            var value = Function(op, propValues);

            return value?.DisplayValue ?? string.Empty;
        }

        /// <summary>
        /// Returns null for null or empty input. Any operator value other than First or Last, such
        /// as an integer cast to the enum, throws.
        /// </summary>
        public Lookup Function(Operators op, IEnumerable<Lookup> parameters)
        {
            var paramsList = parameters?.ToList() ?? new List<Lookup>();

            if (!paramsList.Any())
            {
                return null;
            }

            if (op == Operators.First)
            {
                return paramsList.First();
            }
            else if (op == Operators.Last)
            {
                return paramsList.Last();
            }
            else
            {
                throw new ArgumentException($"{op.ToString()} is not a supported FilterLookupsParser operator.");
            }
        }
    }
}
