/*
 * Places to which an export can be written or sent.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Destination
{
    public enum ExportDestination
    {
        Vault,
        Disk,
        Email,
        Sftp
    }
}
