// The rule's export destination settings, which ExtendedReportingRule, ExtendedReportingModule
// and SourceObjectModifications use, in the shape of
// ExportFileFormatSettings: one destination chosen, one settings block per destination, and a factory for the
// matching DataExporter (with the source object, or with the vault alone for runs without a source).
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Disk;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Email;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Sftp;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Vault;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Disk;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Email;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Sftp;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Vault;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
	/// <summary>
	/// Destination picks which of the four settings blocks is used; the other three stay in the
	/// configuration but neither factory method reads them.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = nameof(Destination))]
	public class ExportDestinationSettings
	{
		/// <summary>
		/// A new instance starts with Vault, which matches the editor's DefaultValue, so a freshly
		/// added destination saves to the vault unless changed.
		/// </summary>
		[DataMember(Order = 1, Name = "Destination")]
		[JsonConfEditor(IsRequired = true, Label = "Destination", DefaultValue = ExportDestination.Vault,
			HelpText = "Where the generated report is delivered.")]
		public ExportDestination Destination { get; set; } = ExportDestination.Vault;

		/// <summary>
		/// ShowWhen compares the sibling Destination's serialized value with the strings 'Vault',
		/// 'Disk', 'Email' and 'Sftp', so these must match the ExportDestination member names;
		/// renaming a member would leave its settings block permanently hidden in the editor.
		/// </summary>
		[DataMember(Order = 2, Name = "VaultDestinationSettings")]
		[JsonConfEditor(Label = "Vault settings", HelpText = "Settings for saving the report to the source object.",
			Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Destination' && .value == 'Vault' } }")]
		public VaultExportDestination VaultDestinationSettings { get; set; } = new VaultExportDestination();

		[DataMember(Order = 3, Name = "DiskDestinationSettings")]
		[JsonConfEditor(Label = "Disk settings", HelpText = "Settings for saving the report to a folder.",
			Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Destination' && .value == 'Disk' } }")]
		public DiskExportDestination DiskDestinationSettings { get; set; } = new DiskExportDestination();

		[DataMember(Order = 4, Name = "EmailDestinationSettings")]
		[JsonConfEditor(Label = "E-mail settings", HelpText = "Settings for sending the report by e-mail.",
			Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Destination' && .value == 'Email' } }")]
		public EmailExportDestination EmailDestinationSettings { get; set; } = new EmailExportDestination();

		[DataMember(Order = 5, Name = "SftpDestinationSettings")]
		[JsonConfEditor(Label = "SFTP settings", HelpText = "Settings for uploading the report to an SFTP server.",
			Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Destination' && .value == 'Sftp' } }")]
		public SftpExportDestination SftpDestinationSettings { get; set; } = new SftpExportDestination();

		/// <summary>
		/// Exporter for the selected destination, working on the source object (placeholders expand on it).
		/// </summary>
		public DataExporter DataExporterFactory(OutgoingMailServer server, ObjVerEx source)
		{
			// Each case pairs a destination with its own settings block and exporter type; a
			// destination added to the enum needs a case here and in the vault overload, or it
			// falls through to the default and throws.
			switch (Destination)
			{
				case ExportDestination.Vault:
					return new VaultDataExporter(VaultDestinationSettings, source);
				case ExportDestination.Disk:
					return new DiskDataExporter(DiskDestinationSettings, source);
				case ExportDestination.Email:
					// The e-mail exporter is the only one given the mail server; every other case
					// ignores the server argument, so it only matters when Destination is Email.
					return new EmailDataExporter(server, EmailDestinationSettings, source);
				case ExportDestination.Sftp:
					return new SftpDataExporter(SftpDestinationSettings, source);
				default:
					// Reached only for a value outside the four named members, for example an
					// integer cast to ExportDestination; throwing stops the export instead of
					// sending the report to a guessed destination.
					throw new ArgumentOutOfRangeException(nameof(Destination), "Invalid export destination set in export rule.");
			}
		}

		/// <summary>
		/// Exporter for the selected destination when the rule runs without a source object.
		/// </summary>
		public DataExporter DataExporterFactory(OutgoingMailServer server, Vault vault)
		{
			// Same mapping as the source-object overload, but each exporter gets the vault instead
			// of an object, so there is no source object for it to work on.
			switch (Destination)
			{
				case ExportDestination.Vault:
					return new VaultDataExporter(VaultDestinationSettings, vault);
				case ExportDestination.Disk:
					return new DiskDataExporter(DiskDestinationSettings, vault);
				case ExportDestination.Email:
					// As in the other overload, the server is used only by the e-mail exporter.
					return new EmailDataExporter(server, EmailDestinationSettings, vault);
				case ExportDestination.Sftp:
					return new SftpDataExporter(SftpDestinationSettings, vault);
				default:
					// Kept identical to the other overload's default so both entry points reject
					// an unknown destination with the same exception and message.
					throw new ArgumentOutOfRangeException(nameof(Destination), "Invalid export destination set in export rule.");
			}
		}
	}
}
