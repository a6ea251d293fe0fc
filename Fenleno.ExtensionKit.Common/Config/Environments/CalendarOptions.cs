/*
 * Supplies the configuration editor with calendar choices through EnvironmentsConfig: one option
 * per configured calendar alias, or none when no environments are loaded.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config.Environments
{
    public class CalendarOptions : IStableValueOptionsProvider
    {
        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            return EnvironmentsConfig.GetCalendarOptions();
        }
    }
}
