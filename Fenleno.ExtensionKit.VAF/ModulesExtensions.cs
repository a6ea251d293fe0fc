/*
 * Builds the command list for a module's dashboard: the module's own commands, plus the next and
 * previous page commands from the dashboard list item whose title matches the module's name.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Dashboard.Modules;

namespace Fenleno.ExtensionKit.VAF
{
    public static class ModulesExtensions
    {
        public static List<CustomDomainCommand> GetModuleCommands(this MFiles.VAF.Configuration.Domain.Dashboards.DashboardList modulesDashboardList, IEKModule module)
        {
            List<CustomDomainCommand> commands = new List<CustomDomainCommand>();
            // A null module or null command list starts the result empty instead of throwing.
            commands.AddRange(module?.Commands ?? new List<CustomDomainCommand>());

            MFiles.VAF.Configuration.Domain.Dashboards.DashboardListItem? item = modulesDashboardList?.Items?.FirstOrDefault(m => m?.Title == module?.Name);
            // No matching item, or inner content of another type, returns only the module's own
            // commands; with repeated titles the first match wins.
            if (item?.InnerContent is not ModuleDashboardContent content)
            {
                return commands;
            }

            commands.Add(content.NextPageCommand);
            commands.Add(content.PrevPageCommand);

            return commands;
        }
    }
}
