/*
 * Resolves <<FILENAME>>, <<EXTENSION>> and <<FILENAMEWITHEXTENSION>> expressions to metadata of
 * one file on the object, optionally with a quoted file pattern such as <<EXTENSION('*.pdf')>>.
 * The expression is checked first, then the pattern is read from the regex and the file is looked
 * up with it. The operator text left after stripping the tokens picks which part of the file is
 * returned.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Common.Helpers;
using NLog;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion
{
    public class FileMetadataParser : BeforeExpansionParser
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The pattern has two alternatives: the bare operator, or the operator followed by a
        /// parenthesized argument. Counting groups, the argument with its parentheses is group 5,
        /// which ParseExpression reads.
        /// </summary>
        protected override string Regex => @"(" + OpeningToken + this.AnyOfOperatorsRegex<Operators>() + ClosingToken + @")|" 
            + @"(" + OpeningToken + this.AnyOfOperatorsRegex<Operators>() + @"(\(.*\))" + ClosingToken + ")";

        public enum Operators
        {
            FILENAME,
            EXTENSION,
            FILENAMEWITHEXTENSION
        }

        public override string ParseExpression(string expression, ObjVerEx objVerEx)
        {
            expression = expression?.Trim();

            if (!ContainsExpression(expression))
            {
                throw new ArgumentException($"String {expression} is not a valid FilenameMetadata Parser expression.");
            }

            var r = new Regex(this.Regex ?? string.Empty);

            // For <<FILENAME('*.pdf')>> group 5 is "('*.pdf')", which trims to *.pdf. The bare
            // form leaves it empty.
            var fileNameOrWildcard = r.Match(expression)
                .Groups[5]
                .Value
                .TrimStart('(')
                .TrimEnd(')')
                .Trim('\'');

            // With no pattern, the "*" wildcard accepts any file.
            var propertyDefValue = string.IsNullOrEmpty(fileNameOrWildcard) ? "*" : fileNameOrWildcard;

            var file = objVerEx.GetFileFromObject(new string[] { propertyDefValue });

            if (file == null)
            {
                logger.Warn("File with set wildcard wasn't found on the object");

                return string.Empty;
            }

            var fileProperty = RemoveTokens(expression);

            // FILENAMEWITHEXTENSION must be tested before FILENAME, because FILENAME is its prefix
            // and would match first.
            if (fileProperty.StartsWith("FILENAMEWITHEXTENSION"))
            {
                return $"{file.Title}.{file.Extension}";
            }

            if (fileProperty.StartsWith("EXTENSION"))
            {
                return file.Extension;
            }

            if (fileProperty.StartsWith("FILENAME"))
                return file.Title;

            // Reached when the text between the stripped tokens starts with no operator, for
            // example when the match was found inside longer text.
            throw new ArgumentException($"String {expression} is not a valid FileMetadataParser expression.");
        }
    }
}
