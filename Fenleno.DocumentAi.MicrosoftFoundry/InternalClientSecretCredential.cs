/*
 * Supplies Azure Core access tokens by running the OAuth2 client-credentials grant against the
 * tenant's token endpoint and caching the result. GetToken holds a lock across the cache check and
 * the HTTP call, so concurrent callers share one fetch. GetTokenAsync only wraps the synchronous
 * call. The cache holds a single token and does not compare the requested scope against the one it
 * was issued for.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Newtonsoft.Json;

namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    /// <summary>
    /// Minimal <see cref="TokenCredential"/> that authenticates using OAuth2 client credentials
    /// (Azure AD service principal) via a direct HTTP call to the Azure AD token endpoint.
    /// </summary>
    internal class InternalClientSecretCredential : TokenCredential
    {
        private readonly string _tenantId;
        private readonly string _clientId;
        private readonly string _clientSecret;
        /// <summary>
        /// Starts as the default struct, whose ExpiresOn is the minimum date, so the first GetToken
        /// call always fetches.
        /// </summary>
        private AccessToken _cachedToken;
        private readonly object _lock = new object();

        public InternalClientSecretCredential(string tenantId, string clientId, string clientSecret)
        {
            _tenantId = tenantId;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public override AccessToken GetToken(
            TokenRequestContext requestContext,
            CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                // Reuses the token while more than five minutes remain before the stored expiry,
                // which is already 60 seconds short of the server's. With expires_in 3600, the
                // token is refetched about 54 minutes after it was issued.
                if (_cachedToken.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5))
                    return _cachedToken;

                // Only the first requested scope is sent; when none is given, the Cognitive
                // Services default scope is used.
                var scope = requestContext.Scopes.Length > 0
                    ? requestContext.Scopes[0]
                    : "https://cognitiveservices.azure.com/.default";

                // Each value is percent-escaped, so characters such as & or = in the secret cannot
                // split the form fields.
                var body = $"grant_type=client_credentials" +
                           $"&client_id={Uri.EscapeDataString(_clientId)}" +
                           $"&client_secret={Uri.EscapeDataString(_clientSecret)}" +
                           $"&scope={Uri.EscapeDataString(scope)}";

                string url = $"https://login.microsoftonline.com/{_tenantId}/oauth2/v2.0/token";

                string responseJson;
                using (var client = new System.Net.WebClient())
                {
                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // UploadString without a method argument posts the body. An HTTP or network
                    // error throws out of GetToken and leaves the previous cache entry in place.
                    responseJson = client.UploadString(url, body);
                }

                var tokenResponse = JsonConvert.DeserializeObject<OAuthTokenResponse>(responseJson);
                _cachedToken = new AccessToken(tokenResponse.AccessToken,
                    DateTimeOffset.UtcNow.AddSeconds(tokenResponse.ExpiresIn - 60)); // 60s buffer
                return _cachedToken;
            }
        }

        public override ValueTask<AccessToken> GetTokenAsync(
            TokenRequestContext requestContext,
            CancellationToken cancellationToken)
        {
            return new ValueTask<AccessToken>(GetToken(requestContext, cancellationToken));
        }

        private class OAuthTokenResponse
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }
        }
    }
}
