/*
 * Turns function parameters that name property chains into a list of separate placeholders.
 * GetPropertyChainFromParams passes the parameter list to the private overload. That overload
 * sends each entry through the string overload, which splits on "PROPERTY_" and rewraps every
 * piece as "%PROPERTY_x%". Derived parsers implement ParseExpression and consume this chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.BeforeExpansion
{
    public abstract class BeforeExpansionParser : Parser, IBeforeExpansionParser
    {
        public abstract string ParseExpression(string input, ObjVerEx obj);
        /// <summary>
        /// Returns an empty sequence for null or empty input; a single entry is split directly,
        /// while several entries are each split and the results flattened.
        /// </summary>
        private static IEnumerable<string> SplitProperties(IEnumerable<string> propParams)
        {
            var paramList = propParams != null
                ? propParams.ToList()
                : null;

            paramList = paramList ?? new List<string>();

            var hasParams = paramList.Any();

            if (!hasParams)
            {
                return paramList;
            }

            if (paramList.Count == 1)
            {
                return SplitProperties(paramList.First());
            }

            var splitProperties = paramList.SelectMany(SplitProperties);

            return splitProperties == null ? null : splitProperties.Where(s => !string.IsNullOrWhiteSpace(s));
        }

        protected static IEnumerable<string> SplitProperties(string propParam)
        {
            if (propParam == null)
            {
                return null;
            }

            // Example: "%PROPERTY_1%.%PROPERTY_2%" splits into "%", "1%.%" and "2%"; trimming
            // gives "", "1" and "2"; the blank is dropped and the result is "%PROPERTY_1%" and
            // "%PROPERTY_2%".
            string[] props = propParam.Split(new[] { @"PROPERTY_" }, StringSplitOptions.RemoveEmptyEntries);

            if (props == null)
            {
                return null;
            }

            var propsTrimmed = props.Select(s => s.Trim('%', '.'));

            if (propsTrimmed == null)
            {
                return null;
            }

            var trimmedRealValues = propsTrimmed.Where(s => !string.IsNullOrWhiteSpace(s) && s != "PROPERTY_");

            return trimmedRealValues == null
                ? null
                : trimmedRealValues.Select(s => !s.StartsWith("PROPERTY_") ? $"%PROPERTY_{s}%" : $"%{s}%");
        }

        protected static IEnumerable<string> GetPropertyChainFromParams(IEnumerable<string> propParams)
        {
            var paramList = propParams != null
                ? propParams.ToList()
                : null;

            paramList = paramList ?? new List<string>();

            var hasParams = paramList.Any();

            // Unlike SplitProperties, empty or null input yields null rather than an empty
            // sequence.
            if (!hasParams)
            {
                return null;
            }

            return SplitProperties(paramList);
        }
    }
}
