/*
 * Lists the vault login types, of which MFiles, with value zero, is the only member.
 */
namespace Fenleno.ExtensionKit.Common.Config.VaultToVault.Vault
{
    public enum LoginType
    {
        MFiles = 0
    }
}
