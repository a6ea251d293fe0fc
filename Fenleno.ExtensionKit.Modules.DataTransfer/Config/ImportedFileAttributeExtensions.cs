/*
 * Turns a chosen imported-file attribute into a string for a vault property, using the file system
 * connection, the file path, the import prefix or a regular expression. GetAttributeValue
 * dispatches on the attribute. The plain lookups fall back to placeholder text, while the regex
 * lookups return null when there is no input or no match.
 */
using MFiles.VAF.Configuration.AdminConfigurations;
using NLog;
using System;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
    public static class ImportedFileAttributeExtensions
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any attribute value outside the six handled
        /// cases; a missing prefix becomes an empty string rather than null.
        /// </summary>
        public static string GetAttributeValue(this ImportedFileAttribute attribute, FileSystemConnection connection, string filePath, string importPrefix, string regexPattern)
        {
            switch (attribute)
            {
                case ImportedFileAttribute.HostName:
                    return GetHostName(connection);

                case ImportedFileAttribute.FilePath:
                    return GetFilePath(filePath);

                case ImportedFileAttribute.FilePathRegex:
                    return GetFilePathRegex(filePath, regexPattern);

                case ImportedFileAttribute.Filename:
                    return GetFilename(connection, filePath);

                case ImportedFileAttribute.FilenameRegex:
                    return GetFilenameRegex(connection, filePath, regexPattern);

                case ImportedFileAttribute.ImportPrefix:
                    return importPrefix ?? string.Empty;

                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, "Invalid file attribute");
            }
        }
        
        private static string GetHostName(FileSystemConnection connection)
        {
            return connection?.Host ?? "unknown host";
        }

        private static string GetFilePath(string filePath)
        {
            return !string.IsNullOrWhiteSpace(filePath) ? filePath : "unknown path";
        }

        /// <summary>
        /// A null connection leaves the file name null, so the placeholder is returned instead.
        /// </summary>
        private static string GetFilename(FileSystemConnection connection, string filePath)
        {
            var filename = connection?.GetFileName(filePath);

            return !string.IsNullOrWhiteSpace(filename) ? filename : "unknown filename";
        }

        private static string GetFilenameRegex(FileSystemConnection connection, string filePath, string regexPattern)
        {
            var input = connection?.GetFileName(filePath);

            // Empty input returns before the pattern is checked, so a blank pattern only throws
            // when there is a file name to test.
            if (string.IsNullOrWhiteSpace(input))
                return null;

            // A pattern that is not a valid regular expression makes the Regex constructor throw
            // ArgumentException.
            var regex = 
                !string.IsNullOrWhiteSpace(regexPattern) ? new Regex(regexPattern) : throw new DataTransferException("Filename regex pattern not set");

            var isMatch = regex.IsMatch(input);

            // Only the first whole match is taken, not a capture group; for example, pattern \d+
            // on report_17_v2.pdf yields 17.
            var matchValue = isMatch ? regex.Match(input).Value : null;

            _logger.Trace(isMatch ? "Filename {FileName} matches regex {Regex} with match {Match}." : "Filename {FileName} does not match regex {Regex}.", 
                input, regex, matchValue);

            return matchValue;
        }

        private static string GetFilePathRegex(string filePath, string regexPattern)
        {
            // Same rules as the filename variant, but the full path is matched, so the pattern
            // also sees the directory parts.
            if (string.IsNullOrWhiteSpace(filePath))
                return null;

            var regex =
                !string.IsNullOrWhiteSpace(regexPattern) ? new Regex(regexPattern) : throw new DataTransferException("File path regex pattern not set");
                
            var isMatch = regex.IsMatch(filePath);

            var matchValue = isMatch ? regex.Match(filePath).Value : null;

            _logger.Trace(isMatch ? "Path {FilePath} matches regex {Regex} with match {Match}." : "Path {FilePath} does not match regex {Regex}.",
                filePath, regex, matchValue);

            return matchValue;
        }
    }
}
