/*
 * Chooses which exporter InsightsModule creates for one backup target.
 */
namespace Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup
{
    public enum BackupDestination
    {
        Vault,
        NamedValueStorage
    }
}
