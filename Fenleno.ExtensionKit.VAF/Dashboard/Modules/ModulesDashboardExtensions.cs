/*
 * Builds the Modules section of a vault application dashboard: a heading followed by one list item
 * for each visible module. For each module it collects the module's custom commands and gathers
 * task executions from every given queue. It keeps only the tasks that belong to that module and
 * passes them to a content class chosen by the module's type. An exception while building one
 * module's content becomes an HTML error message inside that module's item, so the other modules
 * still render. A task-fetch failure is not thrown; it travels through an out parameter to the
 * content class, along with a null task list.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Extensions;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.VAF.Config;

namespace Fenleno.ExtensionKit.VAF.Dashboard.Modules
{
	public static class ModulesDashboardExtensions
	{
		public static IDashboardContent GenerateModulesDashboardContent
		(
			this Vault vault,
			IEnumerable<IEKModule> modules,
			Fenleno.ExtensionKit.Common.License license,
			TaskManagerEx<Config.Configuration> taskManager,
			bool dashboardLoggingEnabled,
			params string[] queues
		)
		{
			// The heading is added before the list, so it always appears above the module items.
			DashboardContentCollection result = new DashboardContentCollection
			{
				new DashboardCustomContent("<h2>Modules</h2>"),
				GenerateModulesDashboardList(vault, modules, license, taskManager, dashboardLoggingEnabled, queues)
			};

			return result;
		}

		private static DashboardList GenerateModulesDashboardList
		(
			Vault vault,
			IEnumerable<IEKModule> modules,
			Fenleno.ExtensionKit.Common.License license,
			TaskManagerEx<Config.Configuration> taskManager,
			bool dashboardLoggingEnabled,
			params string[] queues
		)
		{
			DashboardList result = new DashboardList();

			// Null modules still produce an empty list, so the heading is shown with no items.
			if (modules == null)
			{
				return result;
			}

			if (result.Items == null)
			{
				result.Items = new List<DashboardListItem>();
			}

			foreach (IEKModule module in modules)
			{
				// When a license is given, a module is skipped if its Audience is greater than the
				// license's UserType when both are compared as integers. For example, UserType 1
				// and Audience 2 gives 1 < 2, so the module is hidden. With a null license, no
				// audience filtering happens.
				if (module == null || !module.ShowInVafDashboard || license != null && (int)license.UserType < (int)module.Audience)
				{
					continue;
				}

				result.Items.Add(GenerateModulePanel(vault, module, taskManager, dashboardLoggingEnabled, queues));
			}

			return result;
		}

		private static DashboardListItem GenerateModulePanel
		(
			Vault vault,
			IEKModule module,
			TaskManagerEx<Config.Configuration> taskManager,
			bool dashboardLoggingEnabled,
			params string[] queues
		)
		{
			List<DashboardCommand> dashboardCommands = null;
			IDashboardContent content;

			try
			{
				dashboardCommands = CommandsForDashboard(module);

				// TryGetModuleTasks runs first and reports failure through its out parameter. A
				// task-fetch error therefore does not reach the catch below; the content object
				// receives it instead.
				content = BaseDashboardContentFactory
				(
					vault,
					module,
					TryGetModuleTasks
					(
						module,
						taskManager,
						queues,
						out Exception moduleTasksFetchError
					),
					moduleTasksFetchError,
					dashboardLoggingEnabled
				);
			}

			catch (Exception e)
			{
				// Commands are replaced with an empty list, so an errored item shows no command
				// buttons even if CommandsForDashboard had succeeded.
				dashboardCommands = new List<DashboardCommand>();

				// Exception messages and the stack trace are HTML-encoded before being embedded.
				// Newlines in the stack trace become line breaks, and a null stack trace adds
				// nothing.
				content = new DashboardCustomContent
				(
					"<p>" +
					$"An error occurred generating dashboard content for module. {WebUtility.HtmlEncode(OtherHelpers.GetAllExceptionMessages(e))}<br/>" +
					$"{WebUtility.HtmlEncode(e.StackTrace)?.Replace("\n", "<br/>")}" +
					"</p>"
				);
			}

			return new DashboardListItemWithNormalWhitespace
			{
				Title = module?.Name,
				StatusSummary = new DomainStatusSummary
				{
					Description = module?.Description
				},
				InnerContent = content,
				Commands = dashboardCommands
			};
		}

		private static List<DashboardCommand> CommandsForDashboard
		(
			IEKModule module
		)
		{
			List<DashboardCommand> dashboardCommands = new List<DashboardCommand>();

			// A null Commands collection is treated as empty, and null entries are skipped.
			foreach (var customCommand in module?.Commands ?? new List<MFiles.VAF.Configuration.AdminConfigurations.CustomDomainCommand>())
			{
				if (customCommand != null)
				{
					dashboardCommands.Add(DashboardHelper.CreateDomainCommand(customCommand.DisplayName, customCommand.ID, customCommand.HelpText));
				}
			}

			return dashboardCommands;
		}

		//Create custom IDashboardContent based on IEKModule type.
		private static BaseDashboardContent BaseDashboardContentFactory
		(
			Vault vault,
			IEKModule module,
			List<TaskInfo<TaskDirective>> moduleTasks,
			Exception moduleTasksFetchError,
			bool dashboardLoggingEnabled
		)
		{
			// The type checks run in order, so a module implementing both interfaces gets
			// trigger-based content. Any other module gets the generic content, which takes no
			// application name argument.
			if (module is ITriggerBasedModule triggerBasedModule)
			{
				return new TriggerBasedModuleDashboardContent
				(
					vault,
					triggerBasedModule,
					moduleTasks,
					moduleTasksFetchError,
					dashboardLoggingEnabled,
					"Fenleno.ExtensionKit.VAF.VaultApplication"
				);
			}

			else if (module is IPropertyBasedModule propertyBasedModule)
			{
				return new PropertyBasedModuleDashboardContent
				(
					vault,
					propertyBasedModule,
					moduleTasks,
					moduleTasksFetchError,
					dashboardLoggingEnabled,
					"Fenleno.ExtensionKit.VAF.VaultApplication"
				);
			}

			return new ModuleDashboardContent
			(
				vault,
				module,
				moduleTasks,
				moduleTasksFetchError,
				dashboardLoggingEnabled
			);
		}

		/// <summary>
		/// On success, error is null and the filtered list is returned. On failure, the caught
		/// exception is stored and null is returned.
		/// </summary>
		private static List<TaskInfo<TaskDirective>> TryGetModuleTasks
		(
			IEKModule module,
			TaskManagerEx<Config.Configuration> taskManager,
			IEnumerable<string> queues,
			out Exception error
		)
		{
			try
			{
				error = null;
				return GetModuleTasks(module, taskManager, queues);
			}

			catch (Exception e)
			{
				error = e;
				return null;
			}
		}

		private static List<TaskInfo<TaskDirective>> GetModuleTasks
		(
			IEKModule module,
			TaskManagerEx<Config.Configuration> taskManager,
			IEnumerable<string> queues
		)
		{
			try
			{
				List<TaskInfo<TaskDirective>> result = new List<TaskInfo<TaskDirective>>();

				// Null queues give an empty list, not null.
				if (queues == null)
				{
					return result;
				}

				foreach (string queue in queues)
				{
					// A null task manager contributes no tasks for each queue instead of throwing.
					IEnumerable<TaskInfo<TaskDirective>> tasksOfQueue = taskManager?.GetAllExecutions<TaskDirective>(queue);

					result.AddRange(tasksOfQueue ?? new List<TaskInfo<TaskDirective>>());
				}

				IEnumerable<TaskInfo<TaskDirective>> moduleSpecificTasks = FilterTasksByModule
				(
					result,
					module?.Key,
					module?.Name
				);

				if (moduleSpecificTasks == null)
				{
					return null;
				}

				// FilterTasksByModule is lazy, so the filtering actually runs here, inside the
				// try, and any exception it raises is wrapped below.
				return moduleSpecificTasks.ToList();
			}

			catch (Exception e)
			{
				// The wrapped exception is what TryGetModuleTasks hands to the dashboard content.
				throw new InvalidOperationException
				(
					"Error getting tasks for module.",
					e
				);
			}
		}

		private static IEnumerable<TaskInfo<TaskDirective>> FilterTasksByModule
		(
			IEnumerable<TaskInfo<TaskDirective>> tasks,
			string moduleKey,
			string moduleName
		)
		{
			// Because this is an iterator, this check runs only on first enumeration and yields an
			// empty sequence when any input is null.
			if (moduleKey == null || moduleName == null || tasks == null)
			{
				yield break;
			}

			foreach (var task in tasks)
			{
				if (task == null)
				{
					continue;
				}

				// ExecuteRule tasks match on the module key, while RunOnce and Recalculate tasks
				// match on the module name. The DirectiveType comparison requires the exact type,
				// so subclasses and all other directive types are dropped.
				if 
				(
					task.DirectiveType == typeof(ExecuteRuleTaskDirective)
					&& task.Directive is ExecuteRuleTaskDirective executeRuleTaskDirective
					&& executeRuleTaskDirective.ModuleKey == moduleKey
				)
				{
					yield return task;
				}

				else if 
				(
					task.DirectiveType == typeof(RunOnceTaskDirective)
					&& task.Directive is RunOnceTaskDirective runOnceTaskDirective
					&& runOnceTaskDirective.ModuleName == moduleName
				)
				{
					yield return task;
				}

				else if 
				(
					task.DirectiveType == typeof(RecalculateTaskDirective)
					&& task.Directive is RecalculateTaskDirective recalculateTaskDirective
					&& recalculateTaskDirective.ModuleName == moduleName
				)
				{
					yield return task;
				}
			}
		}
	}
}
