using System;
using System.Runtime.Serialization;


namespace Fenleno.ExtensionKit.Common.Config.VaultToVault.Vault
{
    /// <summary>
    /// Vault server connection.
    /// </summary>
    [DataContract]
    [MFiles.VAF.Configuration.JsonConfEditor(NameMember = nameof(VaultConnection.VaultName))]
    public class VaultConnection
    {
        /// <summary>
        /// Vault name.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(VaultName))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Vault name", IsRequired = true)]
        public string VaultName { get; set; }

        /// <summary>
        /// Type of login.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(LoginType))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Login type", IsRequired = true, DefaultValue = LoginType.MFiles)]
        public LoginType LoginType { get; set; }

        /// <summary>
        /// The optional domain to use when <see cref="LoginType"/> is <see cref="LoginType.Windows"/>.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(Domain))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Domain", IsRequired = false, Hidden = true,
            ShowWhen = @".parent._children{.key == 'LoginType' && .value == 'Windows' }")]
        public string Domain { get; set; }

        /// <summary>
        /// Username.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(Username))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Username", IsRequired = true)]
        public string Username { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        [MFiles.VAF.Configuration.Security(IsPassword = true)]
        [DataMember(Order = 5, Name = nameof(Password))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Password", IsRequired = true)]
        public string Password { get; set; }

        /// <summary>
        /// The protocol to use when connecting to the server.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(Protocol))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Protocol", IsRequired = false, DefaultValue =  ProtocolSequence.TcpIp)]
        public ProtocolSequence Protocol { get; set; }


        /// <summary>
        /// The network address of the server.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(NetworkAddress))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Network address", IsRequired = false, DefaultValue = "localhost")]
        public string NetworkAddress { get; set; } = "localhost";


        /// <summary>
        /// If true, an encrypted connection should be used.
        /// </summary>
        [DataMember(Order = 9, Name = nameof(EncryptedConnection))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Encrypted connection", IsRequired = false, DefaultValue = false)]
        public bool EncryptedConnection { get; set; }

        #region Settings used when connecting to M-Files server over TcpIp (MFWA)

        /// <summary>
        /// The port of the server.
        /// </summary>
        [DataMember(Order = 8, Name = nameof(Port))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Port", IsRequired = false, DefaultValue = 2266, HideWhen = @".parent._children{.key == 'Protocol' && .value == 'gRPCLocal'}")]
        public int Port { get; set; } = 2266;

        /// <summary>
        /// Endpoint optionally specifies the endpoint to use when connecting to the server.
        /// </summary>
        [DataMember(Order = 8, Name = nameof(Endpoint))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Endpoint", IsRequired = false, DefaultValue = "", Hidden = true, ShowWhen = @".parent._children{.key == 'Protocol' && .value == 'gRPCLocal'}",
            HelpText = "Use an empty value for referring to the current installation, or use the version of the M-Files Server instance you are connecting to (e.g., '20.9.9403.0').")]
        public string Endpoint { get; set; } = "";

        /// <summary>
        /// LocalComputerName optionally specifies the computer name to be used for authentication.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(LocalComputerName))]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Local computer name", IsRequired = false, DefaultValue = "")]
        public string LocalComputerName { get; set; } = "";
        #endregion

    }
}
