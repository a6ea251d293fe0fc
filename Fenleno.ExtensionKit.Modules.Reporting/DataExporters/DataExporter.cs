/*
 * Base for exporters that write report data somewhere: Export calls the subclass's
 * ExportFromStream and turns any failure into one generic exception that keeps the original as its
 * inner exception.
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters;

public abstract class DataExporter
{
	public ObjVerEx? Source { get; set; }
	public MFilesAPI.Vault? Vault { get; set; }

	protected DataExporter(ObjVerEx source)

	{
		Source = source ?? throw new ArgumentNullException(nameof(source));

		// A source without a vault is rejected as well, so both properties are set once this
		// constructor returns.
		Vault = source.Vault ?? throw new ArgumentNullException(nameof(source));
	}

	protected DataExporter(MFilesAPI.Vault vault)

	{
		Vault = vault;
	}

	public string Export(Stream data, string extension)

	{
		try
		{
			return ExportFromStream(data, extension);

		}
		catch (Exception ex)
		{
			throw new Exception("Error exporting data.", ex);
		}
	}

	protected abstract string ExportFromStream(Stream data, string extension);
}
