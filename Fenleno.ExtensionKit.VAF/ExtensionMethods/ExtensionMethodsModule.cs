using System;
using MFiles.VAF;
using MFiles.VAF.Common;

using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.ExtensionMethods;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using Serilog.Context;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.Common.Config.Environments;
using MFiles.VAF.AppTasks;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using MFiles.VAF.Configuration;
using TypedValueIntegrations = Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using MFilesResultType = Fenleno.ExtensionKit.VAF.Config.Integrations.MFilesResultType;
using MFilesPropertyType = Fenleno.ExtensionKit.Common.Config.Integrations.MFilesPropertyType;
using ObjectLookupResultTypeExt = Fenleno.ExtensionKit.Common.Config.Integrations.ObjectLookupResultTypeExt;
using ValueListLookupResultType = Fenleno.ExtensionKit.Common.Config.Integrations.ValueListLookupResultType;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.VAF.Helpers.VaultHelpers.PropertyHelpers;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.ExtensionMethods
{
	/// <summary>
	/// Runs a vault extension method when a rule fires and can write its returned value to a
	/// property on the triggering object or the search result.
	/// </summary>
	public class ExtensionMethodsModule : TriggerBasedModuleUnsafe<Config.ExtensionMethods.Configuration, Fenleno.ExtensionKit.Common.Config.Common.RuleGroup<ExtensionMethodRule>, ExtensionMethodRule, Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings>
	{

		public override ushort EventId => 8170;

		public override string Key => "ExtensionMethods";

		public override string Name => "Extension methods";

		public override string Description => "Define rules for Extension methods execution.";

		public ExtensionMethodsModule(IApplicationLicense license, Config.ExtensionMethods.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
		{
		}

		public Config.ExtensionMethods.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
		{
			if (appConfig == null)
				return null;
			return appConfig.ExtensionMethods;
		}

		protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExtensionMethodRule rule, ExecutionContext executionContext, int currentUserID = -1)
		{
			using (LogContext.PushProperty("Rule", rule?.Name))
			using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				//Silently abort the process if these parameters are not present.
				if (triggerObj == null || rule == null || !rule.Enabled)
					return false;

				// Runs inline in every context the newer base passes (it does its own background
				// hand-off); only a Task context is handed off as an ExtensionMethodRule call carrying
				// only the rule name, objects and user.
				if (executionContext != ExecutionContext.Task)
				{
					ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID, false, false);
				}
				else
				{
					if (executionContext == ExecutionContext.Task)
					{
						this.ExecuteExtMethod<ExtensionMethodsModuleExtMethodInput>("ExtensionMethodRule", new ExtensionMethodsModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
					}
				}
			}
			return true;
		}

		public void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExtensionMethodRule rule, int userID, bool workflowChangesAllowed, bool retry)
		{
			//Silently abort the process if these parameters are not present.
			if (triggerObj == null || rule == null || rule.ExtensionMethodSettings == null)
				return;

			try
			{
				Serilog.Log.Verbose("Source object {Obj} matches rule.", triggerObj.TryGetObjIDString());

				// Placeholders are expanded against the search result only when ValueFrom is
				// VaultSearch; if that result is null, the rule stops here without running
				// anything.
				var targetObj = rule.ExtensionMethodSettings?.ValueFrom == ValueFrom.VaultSearch ? vaultSearchResult : triggerObj;
				if (targetObj?.Vault == null)
					return;
				//Convert placeholders.
				string name = targetObj.ExpandPlaceholderText(rule.ExtensionMethodSettings.Name, returnEmptyIfNotFound: true, removeBreaklines: false);
				string input = targetObj.ExpandPlaceholderText(rule.ExtensionMethodSettings.Input, returnEmptyIfNotFound: true, removeBreaklines: false);

				//Execution.
				string result = targetObj?.Vault?.ExtensionMethodOperations?.ExecuteVaultExtensionMethod(name, input);	
				// Logs the configured name, not the expanded one, so the log shows placeholders
				// unresolved.
				Serilog.Log.Information("Extension method {ExtensionMethod} triggered from object {Obj}.", rule.ExtensionMethodSettings.Name, triggerObj.TryGetObjIDString());

				//Set result to a property
				if (rule.Property?.IsIDAvailable != true)
					return;

				//Define value and where to set it
				ObjVerEx targetObjForResult = rule.UpdatePropertyOn == ExecuteOn.VaultSearch ? vaultSearchResult : triggerObj;
				var prop = targetObjForResult?.Vault?.PropertyDefOperations?.GetPropertyDef(rule.Property.ID);
				// The single returned string is converted to the property's data type; lookup
				// results may search by object type and class, and create the object when
				// CreateIfNotExists is set.
				// Fenleno.ExtensionKit.Common's settings-based CreateTypedValue does it, with the result type split into lookup kind
				// and key (Fenleno.ExtensionKit.VAF's own Integrations class is out of the build: class/namespace clash).
				var resultType = rule.ExtensionMethodSettings.ResultType;
				var typedValue = TypedValueIntegrations.Integrations.CreateTypedValue(targetObjForResult?.Vault, new TypedValueIntegrations.TypedValueObjectSettings
				{
					Items = new[] { result },
					ResultType = resultType == MFilesResultType.ObjectID || resultType == MFilesResultType.ObjectName ? MFilesPropertyType.ObjectLookup
						: resultType == MFilesResultType.ValueListItemID || resultType == MFilesResultType.ValueListItemName ? MFilesPropertyType.ValueListLookup : MFilesPropertyType.SimpleValue,
					OlResultType = resultType == MFilesResultType.ObjectID ? ObjectLookupResultTypeExt.ObjectID : ObjectLookupResultTypeExt.ObjectName,
					VlResultType = resultType == MFilesResultType.ValueListItemID ? ValueListLookupResultType.ValueListItemID : ValueListLookupResultType.ValueListItemName,
					ResultObjectType = new MFIdentifier(rule.ExtensionMethodSettings.ResultObjectType?.ID ?? -1),
					ResultObjClass = new MFIdentifier(rule.ExtensionMethodSettings.ResultObjectClass?.ID ?? -1),
					CreateIfNotExist = rule.ExtensionMethodSettings.CreateIfNotExists,
					SearchTimeout = rule.ExtensionMethodSettings.SearchTimeout,
					OwnerItem = -1,
					ParentItem = -1
				}, prop);
				var value = new PropertyValueClass() { PropertyDef = rule.Property.ID, TypedValue = typedValue, Value = typedValue };
				// Retry is keyed on the placeholder source object's ID even when the value is
				// written to the other object.
				if (!retry)
				{
					Retry(targetObj.ObjID, () => UpdatePropertyOnObjectIfChanged(rule, targetObjForResult, value, userID, workflowChangesAllowed));
				}
				else
				{
					UpdatePropertyOnObjectIfChanged(rule, targetObjForResult, value, userID, workflowChangesAllowed);
				}			
			}
			catch (Exception ex)
			{
				// Failures are logged as warnings and swallowed, so one failing rule does not
				// abort the calling event.
				Serilog.Log.Warning(ex, "Error in rule on source {Source}.", triggerObj.TryGetObjIDString());
			}
		}

		// The newer base only sets changed values on the object in memory; the save stays here.
		private bool UpdatePropertyOnObjectIfChanged(ExtensionMethodRule rule, ObjVerEx obj, PropertyValue newPropVal, int currUser, bool workflowChangesAllowed)
		{
			if (!UpdateModifiedPropertiesOnObject(obj, new[] { newPropVal }, default(MFEventHandlerType)))
				return false;
			obj.SaveProperties();
			return true;
		}
	}
}
