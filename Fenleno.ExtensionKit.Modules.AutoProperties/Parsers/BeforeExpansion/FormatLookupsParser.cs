/*
 * Evaluates <<FORMATLOOKUPS(separator, chain[, template])>> expressions by expanding a property
 * chain from the object and joining one text per result with an unescaped separator. With a
 * template, each referenced object is rendered through ExpandPlaceholderText. Without one, each
 * object's name or title is used, and when the chain yields no objects the chain is expanded
 * straight to strings instead.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MFiles.VAF.Configuration;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion
{
    public class FormatLookupsParser : BeforeExpansionParser
    {
        protected override string Regex => OpeningToken + @"FORMATLOOKUPS\((.*)\)" + ClosingToken;

        public override string ParseExpression(string expression, ObjVerEx obj)
        {
            expression = expression?.Trim();

            if (!ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid FormatLookups expression.");
            }

            var match = new Regex(Regex).Match(expression);

            var groups = match?.Groups;

            if (groups == null || groups.Count != 2)
            {
                throw new ArgumentException($"String {expression} is not a valid FormatLookups expression.");
            }

            var functionParams = ParseFunctionParams(groups[1].Value);

            // At least the separator and the property chain are required; any parameter after the
            // third is ignored.
            if (functionParams == null || functionParams.Length < 2)
            {
                throw new ArgumentException("Separator and at least one property parameter must be specified in FormatLookups expression.");
            }

            // Unescape lets a parameter written as \n or \t join with a real newline or tab. For
            // example, '\n','%PROPERTY_100%' lists the referenced titles one per line.
            var separator = System.Text.RegularExpressions.Regex.Unescape(functionParams[0]);

            List<string> results;

            if (functionParams.Length > 2)
            {
                // Null objects in the expansion stay as null entries, which string.Join writes as
                // empty text between separators.
                results = obj.ExpandReferenceTreeChain(new string[] { functionParams[1] }).Select(
                    o => (o == null) 
                        ? null 
                        : o.ExpandPlaceholderText(functionParams[2], true, false)
                    ).ToList();
            }
            else
            {
                results = ParseExpressionWith2Parameters(functionParams, obj);
            }

            if (results == null)
            {
                throw new ArgumentException("Invalid parameters in FormatLookups expression.");
            }

            return string.Join(separator, results);
        }

        private List<string> ParseExpressionWith2Parameters(string[] @params, ObjVerEx obj)
        {
            var expandedObjVerExTree = obj?.ExpandReferenceTreeChain(new string[] { @params[1] });

            // When the chain yields no objects, the strings from ExpandReferenceTreeChainAsStrings
            // are used instead of titles.
            List<string> results = expandedObjVerExTree.Any()
                ? expandedObjVerExTree.Select(o => o?.GetPropertyText(MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle)).ToList()
                : obj.ExpandReferenceTreeChainAsStrings(new string[] { @params[1] });

            return results;
        }
    }
}
