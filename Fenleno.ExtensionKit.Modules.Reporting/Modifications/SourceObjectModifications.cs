/*
 * Turns a reporting rule's result into pending vault changes on the trigger object instead of
 * writing them directly. GetModifications computes the rule's property values and queues them as
 * an update of the trigger object. It then either attaches the report bytes to that queued update
 * as a file change, or stores them as AdditionalData when nothing is queued or the destination is
 * not the vault. SetSourceObjectModifications builds the file change from the vault destination
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using System.IO;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Vault;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Vault;
using Fenleno.ExtensionKit.Modules.Reporting.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.Reporting.Modifications;

public static class SourceObjectModifications
{
	/// <summary>
	/// Set property and file modifications to execute on the trigger object.
	/// </summary>
	/// <exception cref="ReportingException"></exception>
	public static void GetModifications(
		this UncommittedRuleModifications ruleModifications,
		ObjVerEx triggerObj,
		ObjVerEx vaultSearch,
		ExtendedReportingRule rule,
		byte[] data,
		UncommittedModification modification,
		List<PropertyValue> updatedProperties)
	{
		//Find updated Properties
		foreach (PropertySetterWithUpdateBehavior setter in rule?.Properties ?? new List<PropertySetterWithUpdateBehavior>())
		{
			// Each setter finds its source objects from the trigger object and the vault search
			// result, using its own exclusion flag, static and dynamic filters and sort.
			IEnumerable<ObjVerEx>? newData = setter?.ValueFrom.GetObjects(

				triggerObj,

				vaultSearch,

				setter.ExcludeSourceFromVaultSearchResults,

				setter.StaticVaultSearchFilters,

				setter.DynamicSearchFilters,

				setter.SpecifySearchSort);

			PropertyValue? newDataValue = setter?.CreatePropertyValue(newData, triggerObj);



			updatedProperties.Add(newDataValue!);
		}
		// With no properties collected, the modification is never queued, so
		// ruleModifications.HasModifications() below may stay false and the report goes to AdditionalData
		// instead of the vault.
		if (updatedProperties.Any())
		{
			// The caller's list may already hold values; all of them go into one update keyed by
			// the trigger object's ID string.
			modification.ObjectsForUpdate?.Add(new ObjectForUpdate(triggerObj.TryGetObjIDString(),
				updatedProperties,
				null,
				null,
				null,
				null,
				null));

			ruleModifications.Modifications?.Add(modification);
		}

		if (ruleModifications.HasModifications() && rule is not null && rule.ExportDestinationSettings?.Destination ==
		    ExportDestination.Vault && triggerObj is not null)
		{
			SetSourceObjectModifications(modification, triggerObj, rule, data);
		}
		else
		{
			ruleModifications.AdditionalData = data;
		}
	}

	public static void SetSourceObjectModifications(this UncommittedModification modification, ObjVerEx triggerObj, ExtendedReportingRule rule, byte[] data)
	{
		if (modification.ObjectsForUpdate is not null)
		{
			VaultExportDestination destSettings = rule.ExportDestinationSettings.VaultDestinationSettings;
			// One memory stream over the report bytes is shared by every queued update, so each
			// update gets the same stream instance and position.
			MemoryStream file = new MemoryStream(data);

			// Each update's FilesToAdd or FilesForUpdate list is replaced rather than extended, so
			// any earlier file changes on it are dropped.
			foreach (ObjectForUpdate objectForUpdate in modification.ObjectsForUpdate)
			{
				if (destSettings.Type == FileExportType.AddAsAdditionalFile)
				{
					List<ObjectFileToAdd> objectFilesToAdd = new List<ObjectFileToAdd>();
					ObjectFileToAdd objectFileToAdd = new ObjectFileToAdd(file: null!, "", "");
					// The configured filename is split at its last dot: "Sales.q1.xlsx" gives
					// title "Sales.q1" and extension "xlsx". A name with no dot makes Substring
					// throw ArgumentOutOfRangeException.
					objectFileToAdd.Title = destSettings.Filename.Substring(0, destSettings.Filename.LastIndexOf('.'));
					objectFileToAdd.Extension = destSettings.Filename.Substring(destSettings.Filename.LastIndexOf('.') + 1);
					objectFileToAdd.File = file;

					objectFilesToAdd.Add(objectFileToAdd);

					objectForUpdate.FilesToAdd = objectFilesToAdd;
				}

				// ReplaceExistingFile replaces the file matching the wildcard; any type other than
				// these two adds no file change.
				if (destSettings.Type == FileExportType.ReplaceExistingFile)
				{
					ObjectFileForUpdate updates = new ObjectFileForUpdate(currentFile: null!, updatedFile: null!);
					// All files of the trigger object are listed, and the first one whose name
					// matches FilenameWildcard becomes the file to overwrite; any later matches
					// are left untouched.
					ObjectFile? objectFile = ObjectHelpers.GetFilesFromObject(triggerObj, "*").FirstOrDefault(f =>
						ObjectHelpers.FilenameMatchesWildcard(triggerObj, f, new[] { destSettings.FilenameWildcard }));

					if (objectFile is null)
					{
						throw new ReportingException($"Wildcard '{destSettings.FilenameWildcard}' did not find any file to update.");
					}

					updates.CurrentFile = objectFile;
					updates.UpdatedFile = file;

					List<ObjectFileForUpdate> updatesList = new List<ObjectFileForUpdate>();
					updatesList.Add(updates);

					objectForUpdate.FilesForUpdate = updatesList;
				}
			}
		}
	}
}
