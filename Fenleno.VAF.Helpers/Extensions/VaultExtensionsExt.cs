using MFilesAPI;
using Fenleno.VAF.Helpers.Config;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class VaultExtensionsExt
    {
        public static Vault LoginAsAdmin(this Vault vault, AdminConfigExt config)
        {
            // This calls the AdminConfig overload; Password reads through to base, so login
            // sees the stored value.
            return VaultExtensions.LoginAsAdmin(vault, config);
        }
    }
}
