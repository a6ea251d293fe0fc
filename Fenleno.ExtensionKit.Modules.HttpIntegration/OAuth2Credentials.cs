using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Http.OAuth;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using static Fenleno.ExtensionKit.Common.NamedValueStorage.NamedValueStorageOperations;
using MFNamedValueType = MFilesAPI.MFNamedValueType;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// OAuth 2.0 credentials.
    /// </summary>
    public class OAuth2Credentials
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const MFNamedValueType NvsValueType = MFNamedValueType.MFAdminConfiguration;
        private const string NvsSectionName = "Fenleno.ExtensionKit.Http.OAuth";

        /// <summary>
        /// How will the OAuth2 credentials be transferred with the service request.
        /// </summary>
        public enum CredentialsLocation
        {
            /// <summary>
            /// As POST data in the request body.
            /// </summary>
            RequestBody,

            /// <summary>
            /// As a "Authorization" header in the request sent in the form "Basic [Client ID]:[Client Secret]".
            /// </summary>
            BasicAuthHeader
        }

        /// <summary>
        /// Creates a new instance of the OAuth2Credentials class.
        /// </summary>
        /// <param name="authorizationEndpoint">Authorization endpoint.</param>
        /// <param name="grantType">Authorization grant type (Authorization code vs. Resource Owner Password).</param>
        /// <param name="scope">Scope of access.</param>
        /// <param name="clientId">Client ID.</param>
        /// <param name="clientSecret">Client Password.</param>
        /// <param name="username">User name (for password).</param>
        /// <param name="password">Password (for password auth).</param>
        /// <param name="accessTokenResponseField">Path to access token.</param>
        /// <param name="expiresResponseField">Path to access token expiration.</param>
        /// <param name="refreshTokenResponseField">Path to refresh token.</param>
        /// <param name="accessTokenHeader">Access token header.</param>
        /// <param name="accessTokenHeaderPrefix">Access token header prefix.</param>
        /// <param name="sendCredentialsAs">Controls how the OAuth2 client credentials will be transferred.</param>
        /// <param name="useRefreshTokens">If true, uses refresh tokens to get new access tokens.</param>
        public OAuth2Credentials(
            string authorizationEndpoint,
            string grantType,
            string scope,
            string clientId,
            string clientSecret,
            string username,
            string password,
            string accessTokenResponseField,
            string expiresResponseField,
            string refreshTokenResponseField,
            string accessTokenHeader,
            string accessTokenHeaderPrefix,
            CredentialsLocation sendCredentialsAs,
            bool useRefreshTokens)
        {
            AuthorizationEndpoint = authorizationEndpoint;

            GrantType = grantType;
            Scope = scope;

            ClientId = clientId;
            ClientSecret = clientSecret;
            Username = username;
            Password = password;

            AccessTokenResponseField = accessTokenResponseField;
            ExpiresResponseField = expiresResponseField;
            RefreshTokenResponseField = refreshTokenResponseField;
            AccessTokenHeader = accessTokenHeader;
            AccessTokenHeaderPrefix = accessTokenHeaderPrefix;
            SendCredentialsAs = sendCredentialsAs;

            UseRefreshTokens = useRefreshTokens;
        }

        /// <summary>
        /// Gets the authorization endpoint.
        /// </summary>
        public string AuthorizationEndpoint { get; }

        /// <summary>
        /// Gets the authorization grant type.
        /// </summary>
        public string GrantType { get; }

        /// <summary>
        /// Gets the scope of access.
        /// </summary>
        public string Scope { get; }

        /// <summary>
        /// Gets the client ID.
        /// </summary>
        public string ClientId { get; }

        /// <summary>
        /// Gets the client password.
        /// </summary>
        public string ClientSecret { get; }

        /// <summary>
        /// Gets the user name (for password).
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets the password (for password auth).
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// How will the OAuth2 client credentials be sent.
        /// </summary>
        public CredentialsLocation SendCredentialsAs { get; }

        private string AccessTokenResponseField { get; }

        private string ExpiresResponseField { get; }

        private string RefreshTokenResponseField { get; }

        /// <summary>
        /// Gets the access token header.
        /// </summary>
        public string AccessTokenHeader { get; }

        /// <summary>
        /// Gets the access token header prefix.
        /// </summary>
        public string AccessTokenHeaderPrefix { get; }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string AccessToken { get; private set; }

        /// <summary>
        /// Gets or sets the access token expiration.
        /// </summary>
        private DateTime? AccessTokenExpiration { get; set; }

        /// <summary>
        /// Gets a value indicating whether if refresh tokens should be used for this service.
        /// </summary>
        public bool UseRefreshTokens { get; private set; }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        public string RefreshToken { get; private set; }

        /// <summary>
        /// Gets the key that uniquely identifies current OAuth2Credentials within OAuth2CredentialsStore.
        /// </summary>
        private string NvsKey =>
            AuthorizationEndpoint != null
                ? ComputeSha256Hash($"{new Uri(AuthorizationEndpoint).Host}:{GrantType}:{Scope}:{ClientId}:{ClientSecret}:{Username}:{Password}")
                : null;

        /// <summary>
        /// Determines if the access token has expired.
        /// </summary>
        /// <returns>True, if the token has expired. False, if the token has not expired or its expiration isn't known.</returns>
        public bool HasAccessTokenExpired()
        {
            // A null expiration means either the response carried no expiry field or it could not
            // be parsed; such a token is treated as never expiring.
            if (this.AccessTokenExpiration == null)
            {
                // Token without expiration in the token response does not expire.
                return false;
            }

            // The 30-second margin reports a token as expired slightly before its real expiry, so
            // a request sent with it does not arrive after it lapses. Example: expiry at 12:00:20
            // and now 12:00:00 gives true.
            var earlyExpirationTs = DateTime.Now.AddSeconds(30);

            return this.AccessTokenExpiration.GetValueOrDefault() < earlyExpirationTs;
        }

        /// <summary>
        /// Sets access token, refresh token and expiration from OAuth authorization server's response.
        /// </summary>
        /// <param name="json">Response.</param>
        /// <returns></returns>
        public bool SetTokensFromResponse(JObject json)
        {
            // The field name is used as a JSONPath below the root, so a dotted value such as
            // "data.token" reads a nested property. A null response leaves AccessToken null.
            this.AccessToken = json?.SelectToken("$." + this.AccessTokenResponseField)?.ToString();

            if (this.AccessToken == null)
            {
                Log.Warn("Could not parse access token from service response.");
                return false;
            }

            // The expiration is set inside the local helper as a side effect; the out value is not
            // needed here.
            if (TryToReadExpirationSeconds(json, out _))
            {
                Log.Trace("Fetched new access token valid until {AccessTokenExpirationTs}.", this.AccessTokenExpiration);
            }
            else
            {
                Log.Trace("Fetched new access token that does not expire.");
                // Clears any expiration left over from a previous token, so a new token without
                // expiry is not judged by the old one.
                this.AccessTokenExpiration = null;
            }

            // With refresh tokens off, any refresh token in the response is discarded rather than
            // kept.
            this.RefreshToken = this.UseRefreshTokens ? json?.SelectToken("$." + this.RefreshTokenResponseField)?.ToString() : null;

            return true;

            bool TryToReadExpirationSeconds(JObject obj, out int i)
            {
                var expirationProperty = obj?.SelectToken("$." + this.ExpiresResponseField)?.ToString();

                // Only whole seconds that fit in an int are accepted; a value like "3600.5", an
                // empty field or a missing field counts as no expiry.
                if (!string.IsNullOrWhiteSpace(expirationProperty) &&
                    int.TryParse(expirationProperty, out i))
                {
                    SetExpirationDynamically(i);
                    return true;
                }

                i = 0;
                return false;
            }

            void SetExpirationDynamically(int expiresIn)
            {
                // Expiry is measured from local receipt time, not from when the server issued the
                // token. Example: expires_in 3600 received at 10:00:00 gives 11:00:00.
                var tokenIssuedAt = DateTime.Now;
                this.AccessTokenExpiration = tokenIssuedAt.AddSeconds(expiresIn);
            }
        }

        /// <summary>
        /// Sets token values from <see cref="OAuthTokens"/> instance.
        /// </summary>
        /// <param name="json">OAuth token. This can be null if no tokens were to be found in storage.</param>
        public void SetTokensFromStorage(OAuthTokens json)
        {
            // A null argument clears all token values.
            this.AccessToken = json?.AccessToken;
            this.AccessTokenExpiration = json?.Expiration;
            // Refresh-token use follows the configured setting; a stored refresh token is only
            // taken when refresh tokens are enabled.
            this.RefreshToken = this.UseRefreshTokens ? json?.RefreshToken : null;
        }

        /// <summary>
        /// Clears expired OAuth tokens.
        /// </summary>
        /// <param name="vault">MFiles vault.</param>
        public void ClearTokens(Vault vault)
        {
            this.AccessToken = null;
            this.AccessTokenExpiration = null;
            this.RefreshToken = null;

            // In-memory values are cleared first so the instance is empty even if removing the
            // stored entry fails.
            NamedValueStorageOperations.TryRemoveValueFromNVS(vault, this.NvsKey, out _, NvsSectionName, NvsValueType);
        }

        /// <summary>
        /// Gets stored tokens from store.
        /// </summary>
        /// <param name="vault">MFiles vault.</param>
        /// <returns>Stored tokens.</returns>
        public OAuthTokens GetTokensFromStorage(Vault vault)
        {
            var nvsKey = this.NvsKey;
            var json = NamedValueStorageOperations.GetValueFromNVS(vault, nvsKey, NvsSectionName, NvsValueType);

            if (!string.IsNullOrWhiteSpace(json))
            {
                // Malformed stored JSON yields null, the same as no stored entry.
                return TryDeserializeNvsValue(json);
            }

            return null;
        }

        /// <summary>
        /// Stores OAuth token data to NVS.
        /// </summary>
        /// <param name="vault">MFiles vault.</param>
        public void StoreAccessTokenToNvs(Vault vault)
        {
            var tokens = new OAuthTokens
            {
                AccessToken = this.AccessToken,
                Expiration = this.AccessTokenExpiration,
                RefreshToken = this.UseRefreshTokens ? this.RefreshToken : null
            };

            // Storing also replaces any earlier entry under the same key.
            var success = NamedValueStorageOperations.TrySetValueToNVS(vault, this.NvsKey, JsonConvert.SerializeObject(tokens), NvsSectionName, NvsValueType);
            Log.Trace(success ? "Succesfully stored OAuth access token TO NVS." : "OAuth access token was not stored to NVS successfully.");

            // Each store also sweeps the whole section, so entries written by other credentials
            // are purged too.
            TryDeleteExpiredNvsItems(vault);
        }

        private static void TryDeleteExpiredNvsItems(Vault vault)
        {
            try
            {
                // Errors from the sweep are swallowed so a failed purge never fails storing the
                // token.
                DeleteExpiredNvsItems(vault);
            }
            catch (Exception)
            {
                // Mute exceptions because we don't want to fail because of some unimportant problem in current session.
            }
        }

        private static void DeleteExpiredNvsItems(Vault vault)
        {
            var authSettingsItems = NamedValueStorageOperations.GetValuesFromNVS(vault, NvsSectionName, NvsValueType);

            // A null result from storage is treated as an empty section.
            foreach (var item in authSettingsItems ?? new KeyValuePair<string, string>[0])
            {
                TryDeleteExpiredNvsItem(vault, item);
            }
        }

        private static void TryDeleteExpiredNvsItem(Vault vault, KeyValuePair<string, string> item)
        {
            try
            {
                var oAuthTokens = TryDeserializeNvsValue(item.Value);
                if (oAuthTokens == null)
                {
                    // Entries that cannot be deserialized are removed as well as expired ones.
                    Log.Trace("NVS value with key {OAuthNvsKey} is not valid.", item.Key);
                }
                else if (oAuthTokens.Expiration != null && oAuthTokens.Expiration.Value < DateTime.Now)
                {
                    Log.Trace("Access key stored under key {OAuthNvsKey} has expired and will be deleted.", item.Key);
                }
                else
                {
                    return;
                }

                // A failure on one entry is caught so the remaining entries are still processed.
                NamedValueStorageOperations.TryRemoveValueFromNVS(vault, item.Key, out _, NvsSectionName, NvsValueType);
            }
            catch (Exception)
            {
            }
        }

        private static OAuthTokens TryDeserializeNvsValue(string value)
        {
            try
            {
                return JsonConvert.DeserializeObject<OAuthTokens>(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string ComputeSha256Hash(string rawData)
        {
            // Returns null for blank input, which gives a null storage key.
            if (string.IsNullOrWhiteSpace(rawData))
            {
                return null;
            }

            // Create a SHA256.
            using (var sha256 = SHA256.Create())
            {
                // ComputeHash - returns byte array.
                var bytes = sha256?.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                if (bytes == null)
                {
                    return null;
                }

                // Convert byte array to a string.
                var builder = new StringBuilder();

                for (var i = 0; i < bytes.Length; i++)
                {
                    // Two lowercase hex digits per byte, giving a 64-character key for the 32-byte
                    // hash.
                    builder.Append(bytes[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
