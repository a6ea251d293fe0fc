// Stand-in for MFilesAPI.VaultOnServer (continued): logging in to the vault as the user of the server connection.
using System;

namespace MFilesAPI
{
    public partial class VaultOnServer
    {
        internal MFAuthType loginAuthType = MFAuthType.MFAuthTypeLoggedOnWindowsUser;
        internal string loginAccount;

        /// <summary>A connection with a specific user logs in as that user of the vault; anyone else is refused.</summary>
        private Vault LogInAsConnectedUser(Vault v)
        {
            if (loginAccount == null)
                return v;
            int userId;
            try { userId = v.UserOperations.GetUserIDByLoginName(loginAccount); }
            catch (Exception) { throw Err.Fail("Login to the vault " + Name + " failed: \"" + loginAccount + "\" is not a user of the vault."); }
            v.CurrentLoggedInUserID = userId;
            v.LoginType = loginAuthType;
            return v;
        }
    }
}
