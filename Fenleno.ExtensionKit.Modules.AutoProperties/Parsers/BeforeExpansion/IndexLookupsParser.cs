/*
 * Evaluates <<INDEXLOOKUPS(chain[, prefix[, suffix]])>> expressions by numbering the values that a
 * property chain yields from the object. Each value produces the prefix, its 1-based index and the
 * suffix, and the results are joined with "; ". Only the count of expanded values matters, not
 * their text.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion
{
    public class IndexLookupsParser : BeforeExpansionParser
    {
        protected override string Regex => OpeningToken + @"INDEXLOOKUPS\((.*)\)" + ClosingToken;

        public override string ParseExpression(string expression, ObjVerEx obj)
        {
            expression = expression?.Trim();

            if (!ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid IndexLookups expression.");
            }

            var match = new Regex(Regex).Match(expression);

            var groups = match?.Groups;

            if (groups == null || groups.Count != 2)
            {
                throw new ArgumentException($"String {expression} is not a valid IndexLookups expression.");
            }

            var @params = ParseFunctionParams(groups[1].Value);

            if (@params == null || !@params.Any())
            {
                throw new ArgumentException("Parameters must be specified in IndexLookups expression.");
            }

            // A null expansion is treated as an invalid chain and throws; an empty one yields an
            // empty string.
            var propValues = obj.ExpandReferenceTreeChainAsStrings(new string[] { @params[0] });

            if (propValues == null)
            {
                throw new ArgumentException("Invalid property expression in IndexLookups expression.");
            }

            // The prefix and suffix are the optional second and third parameters and default to
            // empty.
            var pre = string.Empty;

            if (@params.Length >= 2)
            {
                pre = @params[1];
            }

            var post = string.Empty;

            if (@params.Length >= 3)
            {
                post = @params[2];
            }
            
            List<string> values = new List<string>();

            var i = 1;

            // Example: with prefix 'No. ', suffix '.' and three values, the result is "No. 1.; No.
            // 2.; No. 3.".
            foreach (var val in propValues)
            {
                if (i > propValues.Count)
                {
                    break;
                }

                values.Add($"{pre}{i}{post}");

                i++;
            }

            return string.Join("; ", values);
        }
    }
}
