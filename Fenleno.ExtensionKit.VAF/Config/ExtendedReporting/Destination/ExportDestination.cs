/*
 * Where an extended report is exported: the vault, disk, or email.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Destination
{
    public enum ExportDestination
    {
        Vault = 0,
        Disk = 1,
        Email = 2
    }
}
