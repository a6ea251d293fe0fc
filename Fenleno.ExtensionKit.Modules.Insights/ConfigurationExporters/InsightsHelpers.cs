/*
 * Builds the user details recorded with a backup from the vault login account, turning null fields
 * into empty strings. If the lookup fails, the text fields are empty and the ID is kept, so the
 * backup still proceeds.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.Insights.NamedValueStorage;

namespace Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters
{
    public static class InsightsHelpers
    {
        public static UserMetadata GetUserInfo(Vault vault, int userId)
        {
            try
            {
                LoginAccount loginAccount = vault.UserOperations.GetLoginAccountOfUser(userId);
                return new UserMetadata(loginAccount.FullName ?? "", loginAccount.UserName ?? "", loginAccount.EmailAddress ?? "", userId);
            }
            catch
            {
                return new UserMetadata("", "", "", userId);
            }
        }
    }
}
