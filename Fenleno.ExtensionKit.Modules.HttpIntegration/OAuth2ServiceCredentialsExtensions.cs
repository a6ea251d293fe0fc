/*
 * Builds the OAuth2Credentials used for token requests from a configured OAuth2ServiceCredentials,
 * expanding placeholders in the authorization URL against the triggering object. Missing response
 * or token-header sections are replaced by new default settings objects. The private Convert
 * overload maps the configuration's credentials-location enum onto
 * OAuth2Credentials.CredentialsLocation. A missing authorization request yields null instead of
 * credentials.
 */
using Fenleno.ExtensionKit.Common.Config.Http.OAuth;
using Fenleno.ExtensionKit.Common.ModuleConfiguration;
using System;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// OAuth2ServiceCredentials extensions.
    /// </summary>
    public static class OAuth2ServiceCredentialsExtensions
    {
        /// <summary>
        /// Converts OAuth2ServiceCredentials to HttpIntegration.OAuth2Credentials.
        /// </summary>
        /// <param name="config">Config.</param>
        /// <param name="triggerObj">Object that triggers the authentication. Used to get the authorization endpoint URL.</param>
        /// <returns>The converted OAuth2Credentials.</returns>
        public static OAuth2Credentials Convert(this OAuth2ServiceCredentials config, MFiles.VAF.Common.ObjVerEx triggerObj)
        {
            // With no authorization request there is no endpoint or client data to build from, so
            // null is returned; a null config also ends here through the null-conditional.
            if (config?.AuthorizationRequest == null)
            {
                return null;
            }

            var authorizationResponse = config?.AuthorizationResponse;

            if (authorizationResponse == null)
            {
                // A new settings object takes the place of the missing section so the property
                // reads in the constructor call below cannot hit null.
                authorizationResponse = new AuthorizationResponseSettings();
            }

            var generatedOAuthToken = config?.GeneratedOAuthToken;

            if (generatedOAuthToken == null)
            {
                generatedOAuthToken = new GeneratedOAuthTokenSettings();
            }

            // When triggerObj is null the null-conditional gives null, and the raw configured URL
            // is used unexpanded.
            var authorizationEndpoint = triggerObj?.ExpandPlaceholderText(config.AuthorizationRequest.AuthorizationUrl, true, false);
            if (authorizationEndpoint == null)
            {
                authorizationEndpoint = config.AuthorizationRequest.AuthorizationUrl;
            }

            // The endpoint's host, together with grant type, scope, client and user credentials,
            // is hashed into the stored-token key, so expansions resolving to different hosts keep
            // separate stored tokens.
            return new OAuth2Credentials(
                authorizationEndpoint,
                config.AuthorizationRequest.GrantTypeString(),
                config.AuthorizationRequest.Scope,
                config.AuthorizationRequest.ClientId,
                config.AuthorizationRequest.ClientSecret,
                config.AuthorizationRequest.Username,
                config.AuthorizationRequest.Password,

                authorizationResponse.AccessTokenResponseField,
                authorizationResponse.ExpiresResponseField,
                authorizationResponse.RefreshTokenResponseField,

                generatedOAuthToken.AccessTokenHeader,
                generatedOAuthToken.AccessTokenPrefix,

                config.AuthorizationRequest.CredentialsLocation.Convert(),
                authorizationResponse.UseRefreshTokens);
        }

        /// <summary>
        /// Converts credentials location to Fenleno.ExtensionKit.Modules.HttpIntegration.OAuth2Credentials.CredentialsLocation.
        /// </summary>
        /// <param name="location">Credentials location to convert.</param>
        /// <returns>Converted value.</returns>
        private static OAuth2Credentials.CredentialsLocation Convert(this CredentialsLocation location)
        {
            // Any value other than the two known members throws, so a location added to the
            // configuration enum needs a matching case here.
            switch (location)
            {
                case CredentialsLocation.RequestBody:
                    return OAuth2Credentials.CredentialsLocation.RequestBody;

                case CredentialsLocation.BasicAuthHeader:
                    return OAuth2Credentials.CredentialsLocation.BasicAuthHeader;

                default:
                    throw new ArgumentOutOfRangeException(nameof(location), location, $"Invalid credentials location: {location}");
            }
        }
    }
}
