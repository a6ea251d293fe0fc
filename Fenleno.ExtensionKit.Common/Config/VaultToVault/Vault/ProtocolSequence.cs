using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.VaultToVault.Vault
{
    /// <summary>
    /// Represents possible types of a connection
    /// </summary>
    public enum ProtocolSequence
    {
        /// <summary>
        /// TCP/IP network connection.
        /// </summary>
        [EnumMember] TcpIp = 0,

        /// <summary>
        /// Local Procedure Call, local machine process. Local means same machine, so here machine name or address is always ignored.
        /// </summary>
        [EnumMember] LocalProcedureCall = 1,

        /// <summary>
        /// SPX network connection.
        /// </summary>
        [EnumMember] Spx = 2,

        /// <summary>
        /// Http(s) web connection.
        /// </summary>
        [EnumMember] Https = 3,

        /// <summary>
        ///  gRPC, remote connection. For example, to login to M-Server in Azure Virtual Desktop environment.
        /// </summary>
        [EnumMember] gRPC = 4,

        /// <summary>
        ///  gRPC local, connection over named pipe. Local means same machine, also linked to a specific Windows session. Consequently, client and server must be running in the same session.
        /// </summary>
        [EnumMember] gRPCLocal = 5
    }
}
