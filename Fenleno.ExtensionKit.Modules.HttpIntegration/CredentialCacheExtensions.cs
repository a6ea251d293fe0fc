using System;
using System.Net;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Contains extension methods for the <see cref="CredentialCache"/> class.
    /// </summary>
    public static class CredentialCacheExtensions
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Attempts to add a <see cref="NetworkCredential"/> to a
        /// <see cref="CredentialCache"/>; if credentials for the URL and the
        /// authentication type already exist in the cache, they are left as they are.
        /// </summary>
        /// <returns>True if the credential has been added or already exists; false otherwise.</returns>
        public static bool TryAddCredential
            (this CredentialCache credentialCache,
            string url,
            AuthenticationType authType,
            NetworkCredential credential)
        {
            // A null cache returns false before the try block, so nothing is logged.
            if (credentialCache == null)
            {
                return false;
            }

            try
            {
                // Argument checks throw inside the try block, so a bad url or a null credential is
                // logged as a warning and returns false instead of reaching the caller.
                if (string.IsNullOrWhiteSpace(url))
                {
                    throw new ArgumentNullException("url");
                }

                if (credential == null)
                {
                    throw new ArgumentNullException("credential");
                }

                // A malformed or relative url throws here and takes the same warn-and-false path.
                Uri uri = new Uri(url);

                // The key is the URI plus the enum name as the auth type. An existing entry is
                // kept and not replaced, so a different credential for the same key is dropped
                // while the method still returns true.
                try
                {
                    // Add throws if the exact key already exists; that exception marks an existing
                    // entry.
                    credentialCache.Add(uri, authType.ToString(), credential);
                    Logger.Trace("Added {CredentialsType} credentials for {Url} to network credentials cache.",
                        authType, url);
                }
                catch (ArgumentException)
                {
                    Logger.Trace("Credentials {CredentialsType} for {Url} already exist in network credentials cache.",
                        authType, url);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Credentials {CredentialsType} for {Url} could not be added to network credentials cache.",
                    authType, url);
            }

            return false;
        }
    }
}
