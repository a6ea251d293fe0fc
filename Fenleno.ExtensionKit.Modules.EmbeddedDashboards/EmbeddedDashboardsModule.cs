/*
 * Plugs the embedded dashboards module into BaseModule by returning fixed identity values: an
 * event id, a key, a display name and a description. The constructor adds no logic and only
 * forwards the license, configuration, environments, application class name, vault and task
 * manager to the base class.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Config;
using MFiles.VAF;
using MFilesAPI;
using MFiles.VAF.AppTasks;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards
{
    public class EmbeddedDashboardsModule : BaseModule<Configuration, AdvancedModuleSettings>
    {
        public override ushort EventId
        {
            get
            {
                // Constant event id for this module; each call returns the same number.
                return 8300;
            }
        }

        public override string Key
        {
            get
            {
                // Fixed key string; changing it changes the identifier this module reports.
                return "EmbeddedDashboards";
            }
        }

        public override string Name
        {
            get
            {
                return "Embedded Dashboards";
            }
        }

        public override string Description
        {
            get
            {
                return "Define rules for custom embedded dashboards. These dashboards are visible only in M-Files Web and the new M-Files Desktop clients.";
            }
        }

        public EmbeddedDashboardsModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }
    }
}
