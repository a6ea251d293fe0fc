using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
 using System.Collections.Generic;
 using Fenleno.ExtensionKit.VAF.Config.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
	/// <summary>
	/// Configuration file schema.
	/// </summary>
	[DataContract]
	public class Configuration : TriggerBasedModuleConfig<HttpIntegrationRule, AdvancedModuleSettings>
	{
		/// <summary>
		/// Collection of rule groups.
		/// </summary>
		[DataMember(Order = 2, Name = "RuleGroups")]
		[JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
		public override IEnumerable<RuleGroup<HttpIntegrationRule>> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
	}
}
