/*
 * Exports report data as a file change on the source object in the vault. ExportFromStream passes
 * the stored Source and destination settings to the static ExportToObject. That method loads the
 * object's latest version, makes sure it is checked out, lets the settings choose a file modify
 * action, runs it and checks the object back in. On failure it undoes a checkout it started itself
 * and rethrows as ReportingException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Vault;
using Fenleno.ExtensionKit.Modules.Reporting.Exceptions;
using MFilesAPI;
using NLog;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Vault;

public class VaultDataExporter : DataExporter
{
	private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

	private readonly VaultExportDestination _vaultExportDestination;

	public VaultExportDestination? Settings
	{
		get
		{
			return _vaultExportDestination;
		}
	}

	/// <summary>
	/// Constructor for exporting to the source object.
	/// </summary>
	public VaultDataExporter(VaultExportDestination settings, ObjVerEx source) : base(source)
	{
		_vaultExportDestination = settings;
	}

	/// <summary>
	/// Constructor for exporting with only a vault set.
	/// </summary>
	public VaultDataExporter(VaultExportDestination settings, MFilesAPI.Vault vault) : base(vault)
	{
		_vaultExportDestination = settings;
	}

	protected override string ExportFromStream(Stream data, string extension)
	{
		return ExportToObject(this.Source, data, Settings);
	}

	public static string ExportToObject(ObjVerEx? @object,
		Stream data,
		VaultExportDestination settings)
	{
		ObjVerEx latestObject;
		ObjVer? sourceObjVer = @object is not null
			? @object.ObjVer
			: null;

		// An exporter built with only a vault has no Source, so it always stops here.
		if (sourceObjVer is null)
			throw new ReportingException("Source Object file export type cannot be used when no source is selected in configuration.");

		MFilesAPI.Vault? vault = @object.Vault;

		if (vault?.ObjectOperations is null)
			return null;

		bool checkedOut = false;
		latestObject = null;

		try
		{
			//convert objVer to ObjVerEx to be able to start require CheckOut
			latestObject = new ObjVerEx(vault, @object.ObjVer.ObjID.Type, @object.ObjVer.ObjID.ID, -1);
			// Returns whether this call did the checkout. Both EndRequireCheckedOut and the undo
			// in the catch use it, so an object that was already checked out stays checked out.
			checkedOut = latestObject.StartRequireCheckedOut();

			//get files for modification inside vault
			List<ObjectFile> objFiles = latestObject.Vault
				   ?.ObjectFileOperations
				   ?.GetFilesForModificationInEventHandler(latestObject.ObjVer)
				   ?.Cast<ObjectFile>()
				   ?.ToList()
			  ?? new List<ObjectFile>();

			if (settings == null)
				settings = new VaultExportDestination();

			//modify object
			IObjectFileModifyAction? objFileModifier = settings.ObjectFileModifyFactory(latestObject, data, objFiles);

			objFileModifier?.Modify();

			latestObject.EndRequireCheckedOut(checkedOut);//check back in
			_logger.Trace("Updated files on object {Obj}, version {ObjVer}.", latestObject.TryGetObjIDString(), latestObject.TryGetObjVerString());

		}
		catch (Exception ex)
		{
			if (checkedOut && latestObject?.ObjVer is not null)
			{
				vault?.ObjectOperations?.UndoCheckout(latestObject.ObjVer);
			}
			throw new ReportingException($"Error executing rule on source {latestObject?.TryGetObjIDString()}, version {latestObject?.TryGetObjVerString()}.", ex);
		}

		return latestObject.TryGetObjIDString();
	}
}
