/*
 * The two kinds of file location: the vault itself or SFTP.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum FileLocationType
    {
        Vault = 0,
        Sftp
    }
}
