/*
 * Implements FORMATLOOKUPS: the first function parameter is the separator and the rest form a
 * property chain, which is expanded against the object into strings and joined with that
 * separator. A malformed expression, no parameters at all, or an expansion that returns null
 * throws ArgumentException.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public class FormatLookupsParser : BeforeExpansionParser
    {
        protected override string Regex => OpeningToken + @"FORMATLOOKUPS\((.*)\)" + ClosingToken;

        public FormatLookupsParser()
        {
        }

        public override string ParseExpression(string expression, ObjVerEx obj)
        {
            string trimmedExpression = expression?.Trim();

            if (trimmedExpression == null || !ContainsExpression(trimmedExpression))
            {
                throw new ArgumentException($"String {expression} is not a valid FormatLookups experssion.");
            }

            Match match = new Regex(Regex).Match(trimmedExpression);
            var groups = match?.Groups;
            // The pattern has a single capture group, so a match gives exactly two groups: the
            // whole match and the bracket contents.
            if (groups == null || groups.Count != 2)
            {
                throw new ArgumentException($"String {expression} is not a valid FormatLookups experssion.");
            }

            // Remove Format Function and bracket chars
            string[] formatParams = ParseFunctionParams(groups[1].Value);
            if (formatParams == null || formatParams.Count() < 1)
            {
                throw new ArgumentException("Separator and at least one property parameter must be specified in FormatLookups experssion.");
            }
    
            // Process Parsers
            var separator = System.Text.RegularExpressions.Regex.Unescape(formatParams[0]);
            var refPropChain = GetPropertyChainFromParams(formatParams.Skip(1));
            var lookupCol = obj.ExpandReferenceTreeChainAsStrings(refPropChain);
                
            // Execute
            if (lookupCol == null)
            {
                throw new ArgumentException("Invalid parameters in FormatLookups experssion.");
            }

            // An empty collection joins to an empty string rather than throwing.
            return String.Join(separator, lookupCol);
        }
    }
}
