/*
 * Contract for a backup destination: store one backup, and remove expired ones.
 */
namespace Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters
{
    public interface IConfigurationBackupExporter
    {
        void Save(ConfigurationMetadata metadata, string configuration);

        void Cleanup();
    };
}
