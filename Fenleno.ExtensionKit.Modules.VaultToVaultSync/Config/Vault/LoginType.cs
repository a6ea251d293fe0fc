/*
 * Enumerates two login kinds; with no explicit values, Windows is 0 and MFiles is 1.
 */
using MFiles.VAF.Configuration;
using System.Security;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault
{
    public enum LoginType
    {
        Windows,
        MFiles,
    }
}
