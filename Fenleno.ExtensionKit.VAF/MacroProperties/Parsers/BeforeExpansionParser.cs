/*
 * Shared base for parsers that run before placeholder expansion, so they receive the object
 * version alongside the expression. Subclasses implement ParseExpression and turn their function
 * parameters into a property chain through GetPropertyChainFromParams, which rewrites each
 * parameter as separate %PROPERTY_x% placeholders. A single parameter goes straight to the string
 * splitter; several are split one by one, flattened, and blank results dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public abstract class BeforeExpansionParser : Parser, IBeforeExpansionParser
    {
        public abstract string ParseExpression(string input, ObjVerEx obj);

        private static IEnumerable<string> SplitProperties(IEnumerable<string> propParams)
        {
            if (propParams == null || !propParams.Any())
            {
                return propParams;
            }

            if (propParams.Count() == 1)
            {
                return SplitProperties(propParams.First());
            }

            return propParams?.SelectMany(p => SplitProperties(p)).Where(s => !string.IsNullOrWhiteSpace(s));
        }

        /// <summary>
        /// Example: "%PROPERTY_1070.PROPERTY_1071%" splits on PROPERTY_ into "%", "1070." and
        /// "1071%"; trimming % and . gives "", "1070" and "1071"; the empty entry is dropped and
        /// the rest become "%PROPERTY_1070%" and "%PROPERTY_1071%". Null input returns null.
        /// </summary>
        protected static IEnumerable<string> SplitProperties(string propParam)
        {
            if (propParam == null)
            {
                return null;
            }

            var seqList = propParam.Split(new[] { "PROPERTY_" }, StringSplitOptions.RemoveEmptyEntries);
            if (seqList == null) return null;

            // Remove % and . chars
            var trimmedSeqList = seqList?.Select(s => s.Trim('%', '.'));
            if (trimmedSeqList == null) return null;

            // Remove any empty.
            var filteredSeqList = trimmedSeqList?.Where(s => !string.IsNullOrWhiteSpace(s) && s != "PROPERTY_");
            if (filteredSeqList == null)
            {
                return null;
            }

            // Add % and PROPERTY_ chars.
            return filteredSeqList?.Select(s =>
            {
                if (!s.StartsWith("PROPERTY_"))
                {
                    return $"%PROPERTY_{s}%";
                }

                return $"%{s}%";
            });
        }

        protected static IEnumerable<string> GetPropertyChainFromParams(IEnumerable<string> propParams)
        {
            // Returns null rather than an empty sequence when there are no parameters, so callers
            // must check for null before using the chain.
            if (propParams == null || !propParams.Any())
            {
                return null;
            }

            if (propParams.Count() == 1)
            {
                return SplitProperties(propParams.First());
            }

            return SplitProperties(propParams);
        }
    }
}
