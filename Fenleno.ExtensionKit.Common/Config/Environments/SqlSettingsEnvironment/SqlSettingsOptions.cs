/*
 * Supplies the configuration editor with SQL connection choices through EnvironmentsConfig: one
 * option per configured alias, or none when no environments are loaded.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config.Environments.SqlSettingsEnvironment
{
    public class SqlSettingsOptions : IStableValueOptionsProvider
    {
        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            return EnvironmentsConfig.GetSqlConnectionOptions();
        }
    }
}
