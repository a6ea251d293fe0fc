using System;
using MFiles.VAF;
using MFiles.VAF.Common;

using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using Serilog.Context;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.VAF.Integrations;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.VAF.Helpers.VaultHelpers.PropertyHelpers;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.ExtensionMethods
{
	/// <summary>
	/// Runs a vault extension method when a rule fires and can write its returned value to a
	/// property on the triggering object or the search result.
	/// </summary>
	public class ExtensionMethodsModule : TriggerBasedModule<Config.ExtensionMethods.Configuration, ExtensionMethodRule, Config.Common.AdvancedModuleSettings>
	{

		public override ushort EventId => 8170;

		public override string Key => "ExtensionMethods";

		public override string Name => "Extension methods";

		public override string Description => "Define rules for Extension methods execution.";

		public ExtensionMethodsModule(IApplicationLicense license, Config.Configuration config) : base(license, config)
		{
		}

		public sealed override Config.ExtensionMethods.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
		{
			if (appConfig == null)
				return null;
			return appConfig.ExtensionMethods;
		}

		protected override void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExtensionMethodRule rule, ExecutionContext executionContext, int currentUserID = -1)
		{
			using (LogContext.PushProperty("Rule", rule?.Name))
			using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
			{
				//Silently abort the process if these parameters are not present.
				if (triggerObj == null || rule == null || !rule.Enabled)
					return;

				// Transactional runs happen inline with no retry wrapper disabled;
				// non-transactional runs are handed off as an ExtensionMethodRule call carrying
				// only the rule name, objects and user.
				if (executionContext == ExecutionContext.Transactional)
				{
					ExecuteRule(triggerObj, vaultSearchResult, rule, currentUserID, false, false);
				}
				else
				{
					if (executionContext == ExecutionContext.NonTransactional)
					{
						this.ExecuteExtMethod<ExtensionMethodsModuleExtMethodInput>("ExtensionMethodRule", new ExtensionMethodsModuleExtMethodInput(rule.Name, triggerObj, vaultSearchResult, currentUserID), triggerObj.ObjID, triggerObj.Vault);
					}
				}
			}

		}

		public void ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExtensionMethodRule rule, int userID, bool workflowChangesAllowed, bool retry)
		{
			//Silently abort the process if these parameters are not present.
			if (triggerObj == null || rule == null || rule.ExtensionMethodSettings == null)
				return;

			try
			{
				Serilog.Log.Verbose("Source object {Obj} matches rule.", triggerObj.UniqueObjectID());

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
				Serilog.Log.Information("Extension method {ExtensionMethod} triggered from object {Obj}.", rule.ExtensionMethodSettings.Name, triggerObj.UniqueObjectID());

				//Set result to a property
				if (rule.Property?.IsIDAvailable != true)
					return;

				//Define value and where to set it
				ObjVerEx targerObjForResult = rule.UpdatePropertyOn == ExecuteOn.VaultSearch ? vaultSearchResult : triggerObj;
				var prop = targerObjForResult?.Vault?.PropertyDefOperations?.GetPropertyDef(rule.Property.ID);
				// The single returned string is converted to the property's data type; lookup
				// results may search by object type and class, and create the object when
				// CreateIfNotExists is set.
				var typedValue = Integrations.Integrations.CreateTypedValue(targerObjForResult?.Vault, prop, new[] { result }, null, null,
					rule.ExtensionMethodSettings.ResultType,
					rule.ExtensionMethodSettings.ResultObjectType?.ID ?? -1,
					rule.ExtensionMethodSettings.ResultObjectClass?.ID ?? -1,
					rule.ExtensionMethodSettings.CreateIfNotExists,
					rule.ExtensionMethodSettings.SearchTimeout);
				var value = new PropertyValueClass() { PropertyDef = rule.Property.ID, TypedValue = typedValue, Value = typedValue };
				// Retry is keyed on the placeholder source object's ID even when the value is
				// written to the other object.
				if (!retry)
				{
					Retry(targetObj.ObjID, () => UpdatePropertyOnObjectIfChanged(rule, targerObjForResult, value, userID, workflowChangesAllowed));
				}
				else
				{
					UpdatePropertyOnObjectIfChanged(rule, targerObjForResult, value, userID, workflowChangesAllowed);
				}			
			}
			catch (Exception ex)
			{
				// Failures are logged as warnings and swallowed, so one failing rule does not
				// abort the calling event.
				Serilog.Log.Warning(ex, "Error in rule on source {Source}.", triggerObj.UniqueObjectID());
			}
		}


	}
}
