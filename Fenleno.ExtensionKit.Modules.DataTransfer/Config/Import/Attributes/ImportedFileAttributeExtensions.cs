/*
 * Turns a configured file attribute into the string that becomes an imported object's property
 * value. GetAttributeValue switches on the enum and hands off to static helpers in
 * ImportedFileAttributeExtensionsBase, which the simple attribute variant also calls. The plain
 * helpers fall back to placeholder text such as "unknown host", while the regex helpers return
 * null for empty input or no match. The regex helpers throw FileTransferException when the pattern
 * is blank.
 */
using System;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.FileTransfer;
using NLog;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes
{
    public static class ImportedFileAttributeExtensions
	{
		/// <summary>
		/// importPrefix is read only for ImportPrefix, and regexPattern only for the two regex
		/// cases; the other arguments are ignored for those attributes.
		/// </summary>
		public static string GetAttributeValue(this ImportedFileAttribute attribute, FileSystemConnection connection, string filePath, string importPrefix, string regexPattern)
		{
			switch (attribute)
			{
				case ImportedFileAttribute.HostName:
					return ImportedFileAttributeExtensionsBase.GetHostName(connection);
				case ImportedFileAttribute.FilePath:
					return ImportedFileAttributeExtensionsBase.GetFilePath(filePath);
				case ImportedFileAttribute.FilePathRegex:
					return ImportedFileAttributeExtensionsBase.GetFilePathRegex(filePath, regexPattern);
				case ImportedFileAttribute.Filename:
					return ImportedFileAttributeExtensionsBase.GetFilename(connection, filePath);
				case ImportedFileAttribute.FilenameRegex:
					return ImportedFileAttributeExtensionsBase.GetFilenameRegex(connection, filePath, regexPattern);
				case ImportedFileAttribute.ImportPrefix:
					// A null prefix becomes an empty string, not a placeholder like the other
					// cases use.
					return importPrefix ?? string.Empty;
				default:
					// Reached by any enum value not listed above, for example an integer cast to
					// the enum.
					throw new ArgumentOutOfRangeException(nameof(attribute), attribute, "Invalid file attribute");
			}
		}
	}

    public static class ImportedFileAttributeExtensionsBase
	{
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public static string GetFilenameRegex(FileSystemConnection connection, string filePath, string regexPattern)
		{
			// When there is no connection or no filename, the method returns null before the
			// pattern is checked, so a blank pattern is only reported when there is a name to
			// match.
			string filename = connection?.GetFileName(filePath);

			if (string.IsNullOrWhiteSpace(filename))
			{
				return null;
			}

			Regex regex;
			if (!string.IsNullOrWhiteSpace(regexPattern))
			{
				regex = new Regex(regexPattern);
			}
			else
			{
				throw new FileTransferException("Filename regex pattern not set");
			}
			// The result is the first match's value, not the whole name; for example pattern "\d+"
			// on "inv_123_45.pdf" gives "123". A name with no match yields null.
			var isMatch = regex.IsMatch(filename);

			var result = isMatch ? regex.Match(filename).Value : null;

			// The no-match message has two placeholders, so the null result passed as a third
			// argument does not appear in it.
			Log.Trace(
				isMatch ? "Filename {FileName} matches regex {Regex} with match {Match}." : "Filename {FileName} does not match regex {Regex}.", filename, regex,
				result
			);

			return result;
		}

		

		/// <summary>
		/// Matches against the whole path as given, not just the filename, and needs no connection.
		/// </summary>
		public static string GetFilePathRegex(string filePath, string regexPattern)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return null;
			}

			Regex regex;
			if (!string.IsNullOrWhiteSpace(regexPattern))
			{
				regex = new Regex(regexPattern);
			}
			else
			{
				throw new FileTransferException("File path regex pattern not set");
			}
			var isMatch = regex.IsMatch(filePath);

			var result = isMatch ? regex.Match(filePath).Value : null;

			Log.Trace(
				isMatch ? "Path {FilePath} matches regex {Regex} with match {Match}." : "Path {FilePath} does not match regex {Regex}.", filePath, regex,
				result
			);

			return result;
		}

		public static string GetHostName(FileSystemConnection connection)
		{
			// A missing connection and a null Host both give "unknown host".
			return connection?.Host ?? "unknown host";
		}

		public static string GetFilePath(string filePath)
		{
			// A null, empty or whitespace-only path becomes "unknown path".
			string result = !string.IsNullOrWhiteSpace(filePath) ?
				filePath : "unknown path";

			return result;
		}

		public static string GetFilename(FileSystemConnection connection, string filePath)
		{
			// The filename comes from the connection, so a null connection also ends as "unknown
			// filename".
			var filename = connection?.GetFileName(filePath);

			string result = !string.IsNullOrWhiteSpace(filename) ?
				filename : "unknown filename";

			return result;
		}

	   
    }
}
