/*
 * Turns property-chain parameters into a sequence of "%PROPERTY_x%" placeholders for the
 * before-expansion parsers, which inherit the token and argument helpers from Parser.
 * GetPropertyChainFromParams is the entry point: it passes a list of parameter strings to the
 * private overload, which sends each string to the per-string splitter.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion
{
    public abstract class BeforeExpansionParser : Parser, IBeforeExpansionParser
    {
        public abstract string ParseExpression(string input, ObjVerEx obj);

        /// <summary>
        /// Null or empty input gives an empty list. Several strings are split one by one and blank
        /// results are dropped. A single string goes straight to the string overload.
        /// </summary>
        private static IEnumerable<string> SplitProperties(IEnumerable<string> propParams)
        {
            var propParamsList = propParams?.ToList() ?? new List<string>();

            if (!propParamsList.Any())
            {
                return propParamsList;
            }

            if (propParamsList.Count > 1)
            {
                return propParamsList?
                    .SelectMany(SplitProperties)?
                    .Where(s => !string.IsNullOrWhiteSpace(s));
            }

            return SplitProperties(propParamsList.First());
        }

        protected static IEnumerable<string> SplitProperties(string propParam)
        {
            if (propParam == null)
            {
                return null;
            }

            // Example: "%PROPERTY_100%.%PROPERTY_200%" splits into "%", "100%.%" and "200%".
            // Trimming '%' and '.' and dropping blanks leaves "100" and "200", which become
            // "%PROPERTY_100%" and "%PROPERTY_200%".
            var propertyLists = propParam.Split(new string[] { "PROPERTY_" }, StringSplitOptions.RemoveEmptyEntries);

            if (propertyLists == null)
            {
                return null;
            }

            var props = propertyLists.Select(s => s.Trim('%', '.'));

            var properties = props?.Where(s => !string.IsNullOrWhiteSpace(s) && s != "PROPERTY_");

            return properties?.Select(s => s.StartsWith("PROPERTY_") ? "%" + s + "%" : "%PROPERTY_" + s + "%");
        }

        protected static IEnumerable<string> GetPropertyChainFromParams(IEnumerable<string> propParams)
        {
            // Unlike the private overload, empty input here returns null rather than an empty
            // sequence.
            var propParamsList = propParams?.ToList() ?? new List<string>();

            if (!propParamsList.Any())
            {
                return null;
            }

            return SplitProperties(propParamsList);
        }
    }
}
