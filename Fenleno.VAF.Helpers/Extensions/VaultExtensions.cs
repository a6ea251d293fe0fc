/*
 * Vault helpers that fetch property definitions, log in as an administrator, and resolve aliases
 * to IDs. The alias resolvers return null for a null vault, an empty alias, or the API's -1
 * not-found result. LoginAsAdmin opens a separate server connection with credentials from
 * AdminConfig and logs into the vault with the same name. On any failure it logs a warning and
 * returns null.
 */
using System;
using MFilesAPI;
using MFiles.VAF.Configuration;
using NLog;
using Fenleno.VAF.Helpers.Config;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class VaultExtensions
    {
        /// <summary>
        /// One NLog logger is shared by every method in the class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Common

        public static PropertyDef? TryGetPropertyDef(this Vault vault, MFIdentifier property)
        {
            // Identifiers without an available ID are rejected with a warning before any server
            // call.
            if (property?.IsIDAvailable != true)
            {
                Logger.Warn($"Invalid property {property}.");
                return null;
            }
            try
            {
                // A null result is turned into an exception so that it goes through the same
                // logged-warning path and also returns null.
                return vault?.PropertyDefOperations?.GetPropertyDef(property) ??
                             throw new Exception($"Property definition not found for property {property}");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Invalid property {property}.");
                return null;
            }
        }

        public static Vault? LoginAsAdmin(this Vault vault, AdminConfig? config)
        {
            try
            {
                // A new server connection is made. The passed vault supplies only its name.
                var msApp = new MFilesServerApplication();
                // Windows login passes the domain. Any other type, or a null config, uses M-Files
                // user authentication with possibly null credentials.
                if (config?.UserAccountType == AdminConfig.LoginType.Windows)
                    msApp.ConnectAdministrativeEx(null,
                        MFAuthType.MFAuthTypeSpecificWindowsUser,
                        config.Username,
                        config.Password,
                        config.Domain);
                else
                    msApp.ConnectAdministrativeEx(null,
                        MFAuthType.MFAuthTypeSpecificMFilesUser,
                        config?.Username,
                        config?.Password);

                // The vault is located by name among the server's vaults. A null anywhere in the
                // chain yields null, and the debug line is still written.
                var result = msApp.GetVaults()?.GetVaultByName(vault?.Name)?.LogIn();
                Logger.Debug("Logged in to vault {vault} as admin user {user}.", vault?.Name, config?.Username);
                return result;
            }
            catch (Exception ex)
            {
                // Connection, authentication and lookup errors all end here.
                Logger.Warn(ex, "Error logging in to vault {vault} as admin user {user}.", vault?.Name,
                    config?.Username);
                return null;
            }
        }

        public static int? TryGetValueListId(this Vault vault, string alias)
        {
            if (vault is null || string.IsNullOrEmpty(alias))
                return null;
            // -1 is mapped to null: an unknown alias gives -1 and so null, while a found ID such
            // as 101 is returned unchanged.
            var result = vault.ValueListOperations?.GetValueListIDByAlias(alias);
            // ReSharper disable once ExpressionIsAlwaysNull
            return result == -1 ? null : result;
        }

        public static int? TryGetObjectTypeId(this Vault vault, string alias)
        {
            if (vault is null || string.IsNullOrEmpty(alias))
                return null;
            // Same pattern as the value list resolver, for object types.
            var result = vault.ObjectTypeOperations?.GetObjectTypeIDByAlias(alias);
            // ReSharper disable once ExpressionIsAlwaysNull
            return result == -1 ? null : result;
        }

        public static int? TryGetClassId(this Vault vault, string alias)
        {
            if (vault is null || string.IsNullOrEmpty(alias))
                return null;
            // Same pattern, for classes.
            var result = vault.ClassOperations?.GetObjectClassIDByAlias(alias);
            // ReSharper disable once ExpressionIsAlwaysNull
            return result == -1 ? null : result;
        }

        public static int? TryGetPropertyDefId(this Vault vault, string alias)
        {
            if (vault is null || string.IsNullOrEmpty(alias))
                return null;
            // Same pattern, for property definitions.
            var result = vault.PropertyDefOperations?.GetPropertyDefIDByAlias(alias);
            // ReSharper disable once ExpressionIsAlwaysNull
            return result == -1 ? null : result;
        }

        public static int? TryGetWorkflowStateId(this Vault vault, string alias)
        {
            if (vault is null || string.IsNullOrEmpty(alias))
                return null;
            // Same pattern, for workflow states.
            var result = vault.WorkflowOperations?.GetWorkflowStateIDByAlias(alias);
            // ReSharper disable once ExpressionIsAlwaysNull
            return result == -1 ? null : result;
        }

        public static int? TryGetWorkflowId(this Vault vault, string alias)
        {
            if (vault is null || string.IsNullOrEmpty(alias))
                return null;
            // Same pattern, for workflows.
            var result = vault.WorkflowOperations?.GetWorkflowIDByAlias(alias);
            // ReSharper disable once ExpressionIsAlwaysNull
            return result == -1 ? null : result;
        }

        #endregion
    }
}
