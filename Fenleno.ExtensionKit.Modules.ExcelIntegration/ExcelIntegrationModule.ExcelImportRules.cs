/*
 * Runs Excel import rules that read worksheet cells from a file on an M-Files object and write
 * them as property values on target objects. For local execution it opens the first file matching
 * the rule's wildcards. For each action it builds one property value from a cell and queues it for
 * every matching target. Values are grouped per target in a dictionary so each object is saved
 * once with all of its values. Server execution instead calls an extension method and parses its
 * reply as a boolean, and any other context returns true without doing anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Aspose.Cells;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFilesAPI.Extensions;
using Serilog;
using Serilog.Context;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.ExcelIntegration;
using Fenleno.ExtensionKit.Common.Excel;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config;
using Fenleno.ExtensionKit.Module;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;

// ReSharper disable once CheckNamespace
namespace Fenleno.ExtensionKit.Modules.ExcelIntegration
{
	public class ExcelIntegrationModule : TriggerBasedModule<Config.Configuration, ExcelImportRuleGroup, ExcelImportRule, AdvancedModuleSettings>
	{
		public override ushort EventId => 8200;
			
		public override string Key => "ExcelIntegration";

		public override string Name => "Excel integration";

		public override string Description => "Excel integration.";

		public ExcelIntegrationModule(IApplicationLicense license, Config.Configuration config, string vaultApplicationClassName, Vault permanentVault) : base(license, config, vaultApplicationClassName, permanentVault) { }


		protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExcelImportRule rule, ExecutionContext executionContext, int currentUserID = -1)
		{
			// These log properties also apply to everything logged in the nested local call.
			using(LogContext.PushProperty("Rules", new[] {rule?.Name} ))
			using(LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				if (executionContext == ExecutionContext.Local)
				{
					return ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID);
				}

				if (executionContext == ExecutionContext.Server)
				{
					var result = ExecuteExtMethod(
						@"ExcelIntegrationRule",
						new ExcelIntegrationModuleExtMethodInput(rule?.Name, triggerObj, vaultSearchResult, currentUserID),
						triggerObj.ObjID, triggerObj.Vault);
					// Only a reply that bool.TryParse reads as true gives true; an empty,
					// unparsable or "false" reply gives false.
					return !string.IsNullOrWhiteSpace(result) && bool.TryParse(result, out var boolResult) && boolResult;
				}
				return true;
			}
		}

		/// <summary>
		/// Returns false if the trigger, the rule or its actions are null, if no file matches, or
		/// if any action's sheet is missing; in that last case nothing collected so far is saved.
		/// </summary>
		public bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExcelImportRule rule, int currentUserID = -1)
		{
			if (triggerObj != null)
			if (rule != null)
			if (rule.ExcelActions != null)
			{
				if (vaultSearchResult != null)
				{
					// The search result replaces the trigger object as both the file source and
					// the base for target lookup.
					triggerObj = vaultSearchResult;
				}

				var sourceObj = triggerObj;
				var fileFromObject = sourceObj?.GetFileFromObject(rule?.FilenameWildcards?.Select(f => f)?.ToArray());

				if (fileFromObject == null)
				{
					Log.Information("No file matching wildcard {File} was found on object {Obj}, version {ObjVer}.", rule.FilenameWildcards, triggerObj?.TryGetObjIDString(), triggerObj?.TryGetObjVerString());
					return false;
				}

				var targetsToSave = new Dictionary<ObjVerEx, List<PropertyValue>>();
					
				using (var reader = triggerObj?.Vault?.ObjectFileOperations.OpenFileForReading(fileFromObject, triggerObj.Vault))
				{
					List<ObjVerEx> targets = null;
					foreach (var action in rule.ExcelActions)
					{
						// Targets are looked up again for each action, and a null lookup becomes
						// an empty list, so that action then updates nothing.
						targets = action.GetTargets(triggerObj, rule.SearchTimeout)?.Where(t=>action.TargetObj.MatchesFilterConditions(t))?.ToList() ?? new List<ObjVerEx>();

						var sheet = reader.TryGetWorksheet(action.Sheet);

						if (sheet == null)
						{
							return false;
						}

						var property = PermanentVault.GetPropertyDef(action?.Property);
						// One value is built per action and shared by all its targets; it is built
						// even when there are no targets, and any failure propagates.
						var propertyValue = TryCreatePropertyValue(action, sheet, triggerObj, property);

						foreach (var objVerEx in targets)
						{
							// An object hit by several actions collects one value per action, in
							// action order.
							if (!targetsToSave.ContainsKey(objVerEx))
							{
								targetsToSave.Add(objVerEx, new List<PropertyValue>());
							}
							targetsToSave[objVerEx].Add(propertyValue);
						}
					}
				}


				// Saving starts only after the file reader has been disposed.
				SavePropertiesOnMultipleObjects(rule, targetsToSave);
				return true;
			}

			return false;
		}

		private void SavePropertiesOnMultipleObjects(ExcelImportRule rule, Dictionary<ObjVerEx, List<PropertyValue>> targets)
		{
			try
			{
				foreach (var keyValuePair in targets)
				{
					// Reloads the object before its properties are compared and updated.
					keyValuePair.Key?.Refresh();
					UpdatePropertiesOnObjectIfChanged(rule, keyValuePair.Key, keyValuePair.Value, null);
				}
			}
			catch (Exception e)
			{
				// The first failure stops the loop, so objects already processed keep their
				// updates.
				throw new Exception("Unable to update properties on object for rule " + rule.Name, e);
			}
		}


		private static PropertyValue TryCreatePropertyValue(ExcelActionRule action, Worksheet sheet, ObjVerEx objVerEx, PropertyDef prop)
		{
			try
			{
				// Text values use the overload taking the whole PropertyDef; other types pass only
				// its data type and value list.
				var valueToSet = action.ValueType switch
				{
					{ } valueType when valueType == ExcelValueType.Text => action.CreateTypedValue(sheet,
						objVerEx.Vault, prop),
					_ => action.CreateTypedValue(sheet, objVerEx.Vault, prop.DataType, prop.ValueList)
				};

				return new PropertyValue
				{
					PropertyDef = prop.ID,
					TypedValue = valueToSet,
					Value = valueToSet
				}; ;
			}
			catch (Exception e)
			{
				// The column and row are joined into a cell reference, so column "B" and row 3
				// read "B3".
				throw new Exception(string.Format("Unable to create property value of property {0} for value on sheet {1} on cell {2}{3}", prop?.Name, sheet?.Name, action?.Column, action?.Row?.ToString()), e);
			}
		}
	}
}
