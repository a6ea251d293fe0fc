/*
 * Dashboard content for two module kinds, each a ModuleDashboardContent subclass whose
 * GenerateHtml writes the base intro part, its own rule list, then the base background-tasks part,
 * in that order. The property-based class lists enabled rules offered for on-demand recalculation
 * and the trigger-based class lists enabled Run Once rules. Both lists are built the same way:
 * null or disabled rules are dropped, names are HTML-encoded into a bullet list, and an empty or
 * missing result gives a one-sentence message instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using MFilesAPI;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;

namespace Fenleno.ExtensionKit.VAF.Dashboard.Modules
{
	public class PropertyBasedModuleDashboardContent : ModuleDashboardContent
	{
		/// <summary>
		/// The nvsNamespace argument is accepted but not passed to the base constructor.
		/// </summary>
		public PropertyBasedModuleDashboardContent(Vault vault, IPropertyBasedModule module, IEnumerable<MFiles.VAF.AppTasks.TaskInfo<MFiles.VAF.AppTasks.TaskDirective>> taskExecutions, Exception moduleTasksFetchError, bool dashboardLoggingEnabled, string nvsNamespace) : base(vault, module, taskExecutions, moduleTasksFetchError, dashboardLoggingEnabled)
		{
			
		}

		protected override string GenerateHtml()
		{
			var html = new StringBuilder();
			
			AddIntroPart(html);
			AddRecalculateRulesPart(html);
			AddBackgroundTasksPart(html);
			
			return html.ToString();
		}
		
		private void AddRecalculateRulesPart(StringBuilder html)
		{
			// The "as" cast yields null when Module is not property-based, which
			// GenerateRecalculateParagraph renders as the "no rules" message.
			html.AppendLine(GenerateRecalculateParagraph(this.Module as IPropertyBasedModule));
		}
		
		private static string GenerateRecalculateParagraph(IPropertyBasedModule module)
		{
			StringBuilder paragraph = new StringBuilder();

			// The null-conditional chain makes rules null when the module or its rule list is
			// null, and both that and an all-disabled list end in the same message.
			List<PropertyBasedRule> rules = module?.GetRulesForOnDemandRecalculation()?.Where(r => r != null && r.Enabled)?.ToList();
			
			paragraph.Append("<p>");
			
			if (rules == null || !rules.Any())
			{
				paragraph.Append("No rules are configured for recalculation.");
			}
			else
			{
				paragraph.Append("Rules configured for recalculation:");
				paragraph.AppendLine("<ul>");
 
				foreach (PropertyBasedRule pbr in rules)
				{
					// Rule names are encoded so characters such as < or & in a name cannot alter
					// the markup.
					paragraph.Append("<li>" + WebUtility.HtmlEncode(pbr.Name) + "</li>");
				}
				
				paragraph.AppendLine("</ul>");
			}

			paragraph.Append("</p>");
				
			return paragraph.ToString();
		}
	}
	
	
	public class TriggerBasedModuleDashboardContent : ModuleDashboardContent
	{
		public TriggerBasedModuleDashboardContent(Vault vault, ITriggerBasedModule module, IEnumerable<MFiles.VAF.AppTasks.TaskInfo<MFiles.VAF.AppTasks.TaskDirective>> taskExecutions, Exception moduleTasksFetchError, bool dashboardLoggingEnabled, string nvsNamespace) : base(vault, module, taskExecutions, moduleTasksFetchError, dashboardLoggingEnabled)
		{
			
		}

		protected override string GenerateHtml()
		{
			var html = new StringBuilder();
			
			AddIntroPart(html);
			AddRunOnceRulesPart(html);
			AddBackgroundTasksPart(html);
			
			return html.ToString();
		}
		
		private void AddRunOnceRulesPart(StringBuilder html)
		{
			// As with the property-based variant, a module that is not trigger-based arrives as
			// null and produces the "no Run Once rules" text.
			html.AppendLine(GenerateRunOnceParagraph(this.Module as ITriggerBasedModule));
		}
		
		private static string GenerateRunOnceParagraph(ITriggerBasedModule module)
		{
			StringBuilder paragraph = new StringBuilder();

			// Only enabled, non-null Run Once rules are listed; a null module or rule list leaves
			// rules null.
			List<TriggerBasedRule> rules = module?.GetRunOnceRules()?.Where(r => r != null && r.Enabled)?.ToList();
			
			paragraph.Append("<p>");
			
			if (rules == null || !rules.Any())
			{
				paragraph.Append("No Run Once rules are configured.");
			}
			else
			{
				paragraph.Append("Configured Run Once rules:");
				paragraph.AppendLine("<ul>");
 
				foreach (TriggerBasedRule tbr in rules)
				{
					paragraph.Append("<li>" + WebUtility.HtmlEncode(tbr.Name) + "</li>");
				}
				
				paragraph.AppendLine("</ul>");
			}

			paragraph.Append("</p>");
				
			return paragraph.ToString();
		}
	}
}
