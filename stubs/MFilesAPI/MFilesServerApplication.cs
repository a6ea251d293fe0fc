// Stand-in for the authentication of an M-Files server connection (MFilesAPI: MFilesServerApplication.Connect*/ConnectEx3
// with a specific M-Files or Windows user, then VaultOnServer.LogIn): the server's login accounts with their passwords,
// and the vault's users. A second in-memory vault registered on 127.0.0.1 (RegisterVault) is reached only with a user
// name and password that the server knows and a user of that vault; the vault then acts for that user.
namespace MFilesAPI
{
    public partial class MFilesServerApplication
    {
        private MFAuthType loginAuthType = MFAuthType.MFAuthTypeLoggedOnWindowsUser;
        private string loginAccount;

        /// <summary>Host side: the password of a login account on a server (default "localhost").</summary>
        public static void SetLoginAccountPassword(string accountName, string password, string networkAddress = "localhost")
        {
            RegisterServer(networkAddress);
            servers[networkAddress].Passwords[accountName] = password ?? "";
        }

        private static bool IsSpecificUser(MFAuthType authType) =>
            authType == MFAuthType.MFAuthTypeSpecificMFilesUser || authType == MFAuthType.MFAuthTypeSpecificWindowsUser;

        /// <summary>
        /// A specific user must name a login account of the server and give its password; the current Windows user
        /// (or an unknown type) connects as the process does.
        /// </summary>
        private void Authenticate(ServerRegistryEntry server, MFAuthType authType, object userName, object password, object domain)
        {
            loginAuthType = authType;
            loginAccount = null;
            if (!IsSpecificUser(authType))
                return;
            var user = userName as string ?? "";
            var account = authType == MFAuthType.MFAuthTypeSpecificWindowsUser && !string.IsNullOrEmpty(domain as string) ? domain + "\\" + user : user;
            if (!server.Passwords.TryGetValue(account, out var expected) || expected != (password as string ?? ""))
                throw Err.Fail("Login to the M-Files server \"" + server.NetworkAddress + "\" failed: wrong user name or password for \"" + account + "\".");
            loginAccount = account;
        }

        private VaultOnServer WithLogin(VaultOnServer v)
        {
            v.loginAuthType = loginAuthType;
            v.loginAccount = loginAccount;
            return v;
        }
    }
}
