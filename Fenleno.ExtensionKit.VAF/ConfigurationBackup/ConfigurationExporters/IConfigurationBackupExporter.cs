/*
 * Contract for backup writers: Save takes one configuration string with its metadata, and Cleanup
 * takes no arguments.
 */
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters;

public interface IConfigurationBackupExporter
{
    void Save(ConfigurationMetadata metadata, string configuration);
    
    void Cleanup();
}
