/*
 * Turns a sequence of switch settings into a dashboard list with one panel per setting, in input
 * order. Each panel shows the setting's name, an Enabled or Disabled status taken from the
 * setting's stored value, its help text, and a button for the setting's change command when one
 * exists. A null sequence gives an empty list.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration.Domain;
using MFiles.VAF.Configuration.Domain.Dashboards;

namespace Fenleno.ExtensionKit.VAF.Dashboard.AdvancedSettings
{
    public static class AdvancedSettingsDashboardExtensions
    {
        public static DashboardList GenerateAdvancedSettingsDashboardList(this IEnumerable<SwitchSetting> settings)
        {
            var list = new DashboardList();
            // The list's item collection may start out null, so it is created before items are
            // added.
            list.Items ??= new List<DashboardListItem>();

            // A null sequence is treated as empty, which returns a list with no items rather than
            // throwing.
            foreach (var setting in settings ?? Array.Empty<SwitchSetting>())
            {
                list.Items.Add(GenerateSettingPanel(setting));
            }

            return list;
        }

        private static DashboardListItem GenerateSettingPanel(SwitchSetting setting)
        {
            // A null setting still yields a panel, with no title, a Disabled status and empty help
            // text. Reading the status twice calls GetStatus twice, and each call may write the
            // default value to the vault.
            var panel = new DashboardListItem()
            {
                Title = setting?.Name,

                StatusSummary = new DomainStatusSummary()
                {
                    Status = setting == null || !setting.GetStatus() ? DomainStatus.Disabled : DomainStatus.Enabled,
                    Label = setting == null || !setting.GetStatus() ? "Disabled" : "Enabled ",
                    Description = setting?.HelpText ?? string.Empty
                }
            };
            
            var commands = new List<DashboardCommand>();

            // A panel whose setting has no change command gets an empty command list, so no button
            // is shown.
            if (setting?.ChangeCommand != null)
                commands.Add(DashboardHelper.CreateDomainCommand(setting.ChangeCommand.DisplayName, setting.ChangeCommand.ID, setting.ChangeCommand.HelpText));

            panel.Commands = commands;

            return panel;
        }
    }
}
