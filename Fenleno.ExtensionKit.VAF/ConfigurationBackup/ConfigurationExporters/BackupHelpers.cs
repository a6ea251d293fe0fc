/*
 * Builds the user part of backup metadata from the login account of a user ID; null name or email
 * fields become empty strings, and if the lookup throws, a record with empty text but the user ID
 * kept is returned.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.ConfigurationExporters
{
    public static class BackupHelpers
    {
        public static UserMetadata GetUserInfo(Vault vault, int userId)
        {
            try
            {
                var user = vault.UserOperations.GetLoginAccountOfUser(userId);
                return new UserMetadata(fullname: user.FullName ?? "", username: user.UserName ?? "", email: user.EmailAddress ?? "", userId: userId);
            }
            catch
            {
                return new UserMetadata(fullname: "", username: "", email: "", userId: userId);
            }
        }
    }
}
