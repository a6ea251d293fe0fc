/*
 * Lists connection protocol choices, numbered implicitly from 0 for TcpIp to 3 for Https.
 */
namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault
{
    public enum ProtocolSequence
    {
        TcpIp,
        LocalProcedureCall,
        Spx,
        Https
    }
}
