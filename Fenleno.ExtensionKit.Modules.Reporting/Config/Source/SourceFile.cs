/*
 * Decides which document a report starts from. GetSourceFile returns null, which makes
 * ExportFileFormatSettings.DataConverterFactory build a blank document, in these cases: NewFile is
 * selected, the source object is null, the wildcard is blank, or no file matches. For FromTrigger,
 * the first file on the object version whose name matches FilenameWildcard is downloaded in native
 * format. It is copied into a MemoryStream that is rewound to its start before it is returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFilesAPI.Extensions;
using MFiles.VAF.Common;
using NLog;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Source
{
	[DataContract]
	public class SourceFile
	{
		private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
		private SourceFileType _type;
		/// <summary>
		/// Starts as "*", the same value as the editor default.
		/// </summary>
		private string _filenameWildcard = "*";

		[DataMember(Order = 1, Name = "Type")]
		[JsonConfEditor(Label = "Source type", IsRequired = false, DefaultValue = SourceFileType.NewFile,
			HelpText =
				"Report file source type. " +
				"\nWhen NewFile is selected, report will be generated in a new, empty file. " +
				"\nWhen FromTrigger is selected, report will be generated in selected file from trigger source object.")]
		public SourceFileType Type
		{
			get => _type;
			set => _type = value;
		}

		[DataMember(Order = 2, Name = "FilenameWildcard")]
		[JsonConfEditor(Label = "Filename wildcard", IsRequired = false, DefaultValue = "*",
			TypeEditor = "placeholderText",
			HelpText = "Filename wildcard used to select file from trigger source object that the report will be added to.",
			Hidden = true,
			ShowWhen = ".parent{ ._children{ .key == 'Type' && .value == 'FromTrigger' } }")]
		public string FilenameWildcard
		{
			get => _filenameWildcard;
			set => _filenameWildcard = value;
		}

		/// <summary>
		/// Returns the stream of source document for report from select from configuration source.
		/// </summary>
		/// <param name="source">Source object.</param>
		/// <returns>Stream of source document.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown when configuration source for data export report is set to an unknown value.
		/// </exception>
		public Stream GetSourceFile(ObjVerEx source)
		{
			// A null source returns null before Type is checked, so even FromTrigger falls back to
			// a new file without throwing.
			if (source == null)
			{
				return null;
			}

			switch (Type)
			{
				case SourceFileType.NewFile:
					return null;

				case SourceFileType.FromTrigger:
					return GetFileFromTrigger(source);

				default:
					// Reached only for a SourceFileType value that has no case above.
					throw new ArgumentOutOfRangeException(nameof(Type),
						"Invalid source file type set in configuration.");
			}
		}

		private Stream GetFileFromTrigger(ObjVerEx source)
		{
				// A blank wildcard returns null without logging anything, unlike the no-match case
				// below.
				if (string.IsNullOrWhiteSpace(FilenameWildcard))
				{
					return null;
				}

				// get all source files
				var allFiles = source?.Vault?.ObjectFileOperations?.GetFiles(source.ObjVer)?.Cast<ObjectFile>();

				// The wildcard is passed as a one-element array; when several files match, the
				// first in the order GetFiles lists them is used.
				var file = allFiles?.Where(f => ObjectHelpers.FilenameMatchesWildcard(source, f, new[] { FilenameWildcard }))
					.FirstOrDefault();

				if (file != null)
				{
					// The content is copied into memory, so the returned stream stays usable after
					// the download stream is disposed; the whole file is held in memory.
					var stream = new MemoryStream();

					using (var fileStream = new FileDownloadStream(file, source.Vault, MFFileFormat.MFFileFormatNative))
					{
						// try to download 
						fileStream.CopyTo(stream);
					}

					// Rewound after writing, so the converters read the file from its start.
					stream.Position = 0;
					return stream;
				}

				// Also reached when the file list could not be obtained. The warning is logged and
				// the caller receives null, so a new file is created.
				_logger.Warn(
					"Object {Obj}, version {ObjVer}, does not contain any file matching configured wildcard {Wildcard}. Creating new file for export.",
					source.TryGetObjIDString(),
					source.TryGetObjVerString(),
					FilenameWildcard);

				return null;
		}
	}
}
