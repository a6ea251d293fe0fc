/*
 * Holds what is needed to log in to another vault: vault name, login type, optional Windows
 * domain, credentials, protocol, network address, port, encryption flag and local computer name.
 * Each value sits in a private field behind a plain property with no validation. Most field
 * initializers equal the editor DefaultValue, so a connection constructed in code and one added in
 * the editor start alike. The editor titles each connection entry by its VaultName.
 */
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault
{
    [System.Runtime.Serialization.DataContract]
    [JsonConfEditor(NameMember = "VaultName")]
    public class VaultConnection
    {
        private string vaultName;

        /// <summary>
        /// Required in the editor and also the display name of the entry through NameMember on the
        /// class.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1, Name = "VaultName")]
        [JsonConfEditor(Label = "Vault name", IsRequired = true)]
        public string VaultName
        {
            get => vaultName;
            set
            {
                vaultName = value;
            }
        }

        /// <summary>
        /// Starts as the MFiles login type, matching the editor default. Switching the value to
        /// Windows makes the Domain field appear.
        /// </summary>
        private LoginType loginType = LoginType.MFiles;

        [System.Runtime.Serialization.DataMember(Order = 2, Name = "LoginType")]
        [JsonConfEditor(Label = "Login type", IsRequired = true, DefaultValue = LoginType.MFiles)]
        public LoginType LoginType
        {
            get => loginType;
            set
            {
                loginType = value;
            }
        }

        private string domain;

        /// <summary>
        /// Hidden by default. ShowWhen reveals it only when the sibling LoginType entry has the
        /// value Windows, compared as the enum's name string.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 3, Name = "Domain")]
        [JsonConfEditor(Label = "Domain", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'LoginType' && .value == 'Windows' }")]
        public string Domain
        {
            get => domain;
            set
            {
                domain = value;
            }
        }

        private string username;
        /// <summary>
        /// Required for every login type, unlike Domain.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 4, Name = "Username")]
        [JsonConfEditor(Label = "Username", IsRequired = true)]
        public string Username
        {
            get => username;
            set
            {
                username = value;
            }
        }

        private string password;

        /// <summary>
        /// The Security attribute with IsPassword marks this value as a password for the VAF
        /// configuration.
        /// </summary>
        [Security(IsPassword = true)]
        [System.Runtime.Serialization.DataMember(Order = 5, Name = "Password")]
        [JsonConfEditor(Label = "Password", IsRequired = true)]
        public string Password
        {
            get => password;
            set
            {
                password = value;
            }
        }

        private ProtocolSequence protocol;

        /// <summary>
        /// Orders 6 to 10 place the optional network settings after the required login fields in
        /// the serialized form.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 6, Name = "Protocol")]
        [JsonConfEditor(Label = "Protocol", IsRequired = false, DefaultValue = ProtocolSequence.TcpIp)]
        public ProtocolSequence Protocol
        {
            get => protocol;
            set
            {
                protocol = value;
            }
        }

        /// <summary>
        /// Starts at localhost, the editor default, so an unchanged connection targets the local
        /// machine.
        /// </summary>
        private string networkAddress = "localhost";

        [System.Runtime.Serialization.DataMember(Order = 7, Name = "NetworkAddress")]
        [JsonConfEditor(Label = "Network address", IsRequired = false, DefaultValue = "localhost")]
        public string NetworkAddress
        {
            get => networkAddress;
            set
            {
                networkAddress = value;
            }
        }

        /// <summary>
        /// Initializer equals the editor default. Any int is stored as given, since the setter has
        /// no range check.
        /// </summary>
        private int port = 2266;

        [System.Runtime.Serialization.DataMember(Order = 8, Name = "Port")]
        [JsonConfEditor(Label = "Port", IsRequired = false, DefaultValue = 2266)]
        public int Port
        {
            get => port;
            set
            {
                port = value;
            }
        }

        /// <summary>
        /// Starts as false in both the field and the editor.
        /// </summary>
        private bool encryptedConnection = false;

        [System.Runtime.Serialization.DataMember(Order = 9, Name = "EncryptedConnection")]
        [JsonConfEditor(Label = "Encrypted connection", IsRequired = false, DefaultValue = false)]
        public bool EncryptedConnection
        {
            get => encryptedConnection;
            set
            {
                encryptedConnection = value;
            }
        }

        /// <summary>
        /// Empty by default in both the field and the editor.
        /// </summary>
        private string localComputerName = "";

        [System.Runtime.Serialization.DataMember(Order = 10, Name = "LocalComputerName")]
        [JsonConfEditor(Label = "Local computer name", IsRequired = false, DefaultValue = "")]
        public string LocalComputerName
        {
            get => localComputerName;
            set
            {
                localComputerName = value;
            }
        }
    }
}
