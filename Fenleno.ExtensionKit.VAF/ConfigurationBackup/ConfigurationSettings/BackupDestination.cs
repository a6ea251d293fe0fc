/*
 * Names the two places a configuration backup can be written to.
 */
namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationSettings;

public enum BackupDestination
{
    Vault,
    NamedValueStorage
}
