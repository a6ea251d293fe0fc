// Stand-in for the server connection classes of the M-Files COM API (MFilesAPI): MFilesServerApplication, vaults on a
// server, and the vault's installed applications (plain data), backed by an in-memory registry of servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MFilesAPI
{
    public partial class CustomApplication
    {
        public string ID { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Publisher { get; set; } = "";
        public string Version { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool Optional { get; set; }
        public string ChecksumHash { get; set; } = "";
        public string MasterApplication { get; set; } = "";
        public bool RequireSystemConfigurationAccess { get; set; }
        public int ApplicationType { get; set; }
        /// <summary>The application package (.mfappx) as it was installed.</summary>
        public byte[] Package { get; set; }
    }
    public partial class CustomApplications : MFCollection<CustomApplication> { }

    public partial class VaultCustomApplicationManagementOperations
    {
        internal readonly List<CustomApplication> apps = new List<CustomApplication>();
        public CustomApplications GetCustomApplications() { var r = new CustomApplications(); foreach (var a in apps) r.Add(-1, a); return r; }
        public CustomApplication GetCustomApplication(string applicationId) =>
            apps.FirstOrDefault(a => string.Equals(a.ID.Trim('{', '}'), applicationId?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase)) ?? throw Err.NotFound("The application " + applicationId + " is not installed.");
        /// <summary>Installs an application package: a zip (.mfappx) holding appdef.xml (guid, name, version, publisher, description).</summary>
        public void InstallCustomApplication(string applicationPackagePath)
        {
            var bytes = File.ReadAllBytes(applicationPackagePath);
            var app = new CustomApplication { Package = bytes };
            using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(bytes)))
            {
                var entry = zip.Entries.FirstOrDefault(e => string.Equals(e.Name, "appdef.xml", StringComparison.OrdinalIgnoreCase))
                    ?? throw Err.Fail("The application package has no appdef.xml.");
                using (var s = entry.Open())
                {
                    var doc = System.Xml.Linq.XDocument.Load(s);
                    string V(string n) => doc.Root?.Elements().FirstOrDefault(x => x.Name.LocalName == n)?.Value ?? "";
                    // Only these five elements of appdef.xml are read, so fields such as
                    // MasterApplication, Optional and ChecksumHash keep their defaults, while the
                    // M-Files server reads more of the package.
                    app.ID = V("guid"); app.Name = V("name"); app.Version = V("version"); app.Publisher = V("publisher"); app.Description = V("description");
                }
            }
            if (string.IsNullOrEmpty(app.ID)) throw Err.Fail("The application package's appdef.xml has no guid.");
            apps.RemoveAll(a => string.Equals(a.ID, app.ID, StringComparison.OrdinalIgnoreCase));
            apps.Add(app);
        }
        public void UninstallCustomApplication(string applicationId) => apps.RemoveAll(a => string.Equals(a.ID.Trim('{', '}'), applicationId?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
        public void EnableCustomApplication(string applicationId, bool enabled) => GetCustomApplication(applicationId).Enabled = enabled;
    }

    public partial class VaultOnServer
    {
        internal Vault vault;
        public string Name { get; set; } = "";
        public string GUID { get; set; } = "";
        public string ServerAddress { get; set; } = "";
        public Vault LogIn() => LogInAsConnectedUser(vault ?? throw Err.Fail("The vault " + Name + " is not available."));
        /// <summary>
        /// The authentication type and credentials are ignored here, and the login is the same as
        /// LogIn, whereas the M-Files API authenticates as the given user.
        /// </summary>
        public Vault LogInAsUser(MFAuthType authType, string userName = null, string password = null, string domain = null) => LogIn();
        /// <summary>
        /// allowUI and reason are ignored, and the login is the same as LogIn.
        /// </summary>
        public Vault LogInEx(bool allowUI = false, string reason = null) => LogIn();
    }
    public partial class VaultsOnServer : MFCollection<VaultOnServer>
    {
        public VaultOnServer GetVaultByName(string name) =>
            list.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw Err.NotFound("The vault " + name + " does not exist on the server.");
        public VaultOnServer GetVaultByGUID(string guid) =>
            list.FirstOrDefault(v => string.Equals(v.GUID.Trim('{', '}'), guid?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase)) ?? throw Err.NotFound("The vault " + guid + " does not exist on the server.");
    }

    public partial class MFilesVersion
    {
        public int Major { get; set; } = 24; public int Minor { get; set; } = 1; public int Build { get; set; } = 0; public int Patch { get; set; } = 0;
        public string Display => Major + "." + Minor + "." + Build + "." + Patch;
    }

    /// <summary>A server known to the in-memory registry.</summary>
    public partial class ServerRegistryEntry
    {
        public string NetworkAddress { get; set; }
        public readonly List<Vault> Vaults = new List<Vault>();
        internal readonly Dictionary<string, VaultCustomApplicationManagementOperations> Applications = new Dictionary<string, VaultCustomApplicationManagementOperations>(StringComparer.OrdinalIgnoreCase);
    }

    public partial class MFilesServerApplication
    {
        private static readonly Dictionary<string, ServerRegistryEntry> servers = new Dictionary<string, ServerRegistryEntry>(StringComparer.OrdinalIgnoreCase);
        private ServerRegistryEntry connected;

        static MFilesServerApplication()
        {
            var local = new ServerRegistryEntry { NetworkAddress = "localhost" };
            servers["localhost"] = local;
            servers["127.0.0.1"] = local;
            servers["::1"] = local;
            servers[Environment.MachineName] = local;
        }

        /// <summary>Host side: makes a vault known to a server (default "localhost").</summary>
        public static void RegisterVault(Vault vault, string networkAddress = "localhost")
        {
            if (!servers.TryGetValue(networkAddress, out var s)) servers[networkAddress] = s = new ServerRegistryEntry { NetworkAddress = networkAddress };
            s.Vaults.RemoveAll(v => v.GetGUID() == vault.GetGUID());
            s.Vaults.Add(vault);
        }

        public static void RegisterServer(string networkAddress)
        {
            if (!servers.ContainsKey(networkAddress)) servers[networkAddress] = new ServerRegistryEntry { NetworkAddress = networkAddress };
        }

        /// <summary>
        /// Every public connect overload reaches this method with only the address, auth type and
        /// credentials. Time zone, protocol sequence, endpoint, SPN, encryption, local computer
        /// name and the anonymous-connection flag are dropped, and no network connection is made.
        /// When it returns, the result is Authenticated, whereas the M-Files API uses these
        /// arguments to reach a real server.
        /// </summary>
        private MFServerConnection Connect(string networkAddress, MFAuthType authType, object userName, object password, object domain)
        {
            var address = string.IsNullOrWhiteSpace(networkAddress) ? "localhost" : networkAddress.Trim();
            if (!servers.TryGetValue(address, out var s))
                throw Err.Fail("Cannot connect to the M-Files server \"" + address + "\": the server is unknown or not reachable.");
            Authenticate(s, authType, userName, password, domain);
            connected = s;
            return MFServerConnection.MFServerConnectionAuthenticated;
        }

        private ServerRegistryEntry Server => connected ?? throw Err.Fail("Not connected to an M-Files server.");

        public MFServerConnection Connect(MFAuthType authType = MFAuthType.MFAuthTypeLoggedOnWindowsUser, object userName = null, object password = null, object domain = null, object protocolSequence = null, object networkAddress = null, object endpoint = null, object localComputerName = null, bool allowAnonymousConnection = false)
            => Connect(networkAddress as string, authType, userName, password, domain);

        public MFServerConnection ConnectEx(object timeZone, MFAuthType authType = MFAuthType.MFAuthTypeLoggedOnWindowsUser, object userName = null, object password = null, object domain = null, object spn = null, object protocolSequence = null, object networkAddress = null, object endpoint = null, object localComputerName = null, bool allowAnonymousConnection = false)
            => Connect(networkAddress as string, authType, userName, password, domain);

        public MFServerConnection ConnectEx3(object timeZone, MFAuthType authType = MFAuthType.MFAuthTypeLoggedOnWindowsUser, object userName = null, object password = null, object domain = null, object spn = null, object protocolSequence = null, object networkAddress = null, object endpoint = null, bool encryptedConnection = false, object localComputerName = null, bool allowAnonymousConnection = false)
            => Connect(networkAddress as string, authType, userName, password, domain);

        public MFServerConnection ConnectAdministrative(object timeZone = null, MFAuthType authType = MFAuthType.MFAuthTypeLoggedOnWindowsUser, object userName = null, object password = null, object domain = null, object protocolSequence = null, object networkAddress = null, object endpoint = null, object localComputerName = null)
            => Connect(networkAddress as string, authType, userName, password, domain);

        public MFServerConnection ConnectAdministrativeEx(object timeZone = null, MFAuthType authType = MFAuthType.MFAuthTypeLoggedOnWindowsUser, object userName = null, object password = null, object domain = null, object spn = null, object protocolSequence = null, object networkAddress = null, object endpoint = null, bool encryptedConnection = false, object localComputerName = null)
            => Connect(networkAddress as string, authType, userName, password, domain);

        public void Disconnect() => connected = null;

        private VaultOnServer ToVaultOnServer(Vault v) => WithLogin(new VaultOnServer { vault = v, Name = v.Name, GUID = v.GetGUID(), ServerAddress = Server.NetworkAddress });

        public VaultsOnServer GetVaults() { var r = new VaultsOnServer(); foreach (var v in Server.Vaults) r.Add(-1, ToVaultOnServer(v)); return r; }
        /// <summary>
        /// Returns every registered vault, the same list as GetVaults, whereas the M-Files API
        /// lists only the vaults that are online.
        /// </summary>
        public VaultsOnServer GetOnlineVaults() => GetVaults();

        public Vault LogInToVault(string vaultGuid) => GetVaults().GetVaultByGUID(vaultGuid).LogIn();
        /// <summary>
        /// allowUI is ignored.
        /// </summary>
        public Vault LogInToVaultEx(string vaultGuid, bool allowUI = false) => LogInToVault(vaultGuid);

        public MFilesVersion GetServerVersion() => new MFilesVersion();

        public VaultCustomApplicationManagementOperations GetCustomApplicationManagementOperations(string vaultGuid)
        {
            var key = vaultGuid?.Trim('{', '}') ?? "";
            if (!Server.Applications.TryGetValue(key, out var ops)) Server.Applications[key] = ops = new VaultCustomApplicationManagementOperations();
            return ops;
        }
    }
    public partial class MFilesServerApplicationClass : MFilesServerApplication { }

    public enum MFServerConnection { MFServerConnectionAnonymous = 0, MFServerConnectionAuthenticated = 1 }
}
