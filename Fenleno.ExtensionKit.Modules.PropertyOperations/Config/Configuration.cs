/*
 * Defines the module's serialized configuration, extending the trigger-based module config with
 * property operations rule groups and rules, advanced settings, and an environments section.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Validation;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
	/// <summary>
	/// Represents complete module configuration.
	/// </summary>
	[DataContract]
	public class Configuration : TriggerBasedModuleConfig<PropertyOperationsRuleGroup, PropertyOperationsRule, AdvancedModuleSettings>
	{
		/// <summary>
		/// Re-declared to attach contract order and editor metadata; the value itself is stored in
		/// the base class.
		/// </summary>
		[DataMember(Order = 2, Name = "RuleGroups"),
		 JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
		public override List<PropertyOperationsRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }

		/// <summary>
		/// Lacking DataMember, this field is skipped by the data contract serializer.
		/// </summary>
		public EnvironmentsConfiguration Environment;
	}
}
