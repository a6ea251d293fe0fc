/*
 * Builds and sends outgoing HTTP requests for vault objects. The request comes either from
 * HttpSettings, whose URL, query parameters, headers and body are expanded against an object
 * version, or from an HttpRollbackQuery that already holds the URL, headers and timeout. Both
 * Invoke overloads build the URL and dispatch on the configured method to a verb helper. That
 * helper creates the request, sets headers and a timeout, attaches a body for POST, PUT and PATCH,
 * and passes it to ExecuteRequest to send synchronously and log. OAuth access tokens live on the
 * shared OAuth2Credentials object and are looked up in memory, then in the vault's NVS, then
 * renewed from the token endpoint, and fresh tokens are written back to NVS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using MFiles.VAF;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Wrapper methods for performing external HTTP requests.
    /// </summary>
    public static class HttpIntegrations
    {
        /// <summary>
        /// One NLog logger shared by all static methods. It is named after this class through
        /// GetCurrentClassLogger, so its output can be filtered by the class name.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Performs the http request using the credentials and url services.
        /// </summary>
        public static HttpResponseMessage Invoke(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, Fenleno.ExtensionKit.Common.Config.Http.HttpMethod method, ValueTuple<BodyType, string> body, HttpRollbackQuery httpRollbackQuery, ValueTuple<bool, bool> log)
        {
            // The rollback query supplies the base URL, query parameters, headers and timeout,
            // while the body comes separately in the body tuple as a body type and its text.
            var url = httpRollbackQuery.BaseUrl;
            var queryParam = httpRollbackQuery.QueryParams;
            var headers = httpRollbackQuery.Headers;
            var timeout = httpRollbackQuery.Timeout;
            // Query parameters are escaped and appended here, so the verb helpers receive a
            // finished URL and never touch the query string again.
            var executeUrl = ConstructUrl(url, queryParam);

            // GET and DELETE get only headers and timeout, while POST, PUT and PATCH get the whole
            // rollback query plus the body. Those helpers read headers and timeout themselves and
            // also attach content.
            switch (method)
            {
                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.GET:
                    return Get(vault, client, credentials, executeUrl, headers, timeout, log);

                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.POST:
                    return Post(vault, client, credentials, executeUrl, body, httpRollbackQuery, log);

                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.PUT:
                    return Put(vault, client, credentials, executeUrl, body, httpRollbackQuery, log);

                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.PATCH:
                    return Patch(vault, client, credentials, executeUrl, body, httpRollbackQuery, log);

                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.DELETE:
                    return Delete(vault, client, credentials, executeUrl, headers, timeout, log);

                // A method value outside the five handled verbs yields null rather than an
                // exception, so callers must handle a null response.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Performs the HTTP request.
        /// </summary>
        public static HttpResponseMessage Invoke(HttpClient client, Credentials credentials, HttpSettings settings, MFilesAPI.ObjVer objVer, MFilesAPI.Vault vault, ValueTuple<bool, bool> log)
        {
            // Credentials are not checked here: a null credentials object just means no
            // authentication header is added. Any other missing argument makes the call return
            // null without sending anything.
            if (client == null || settings == null || objVer == null || vault == null)
            {
                return null;
            }
            
            // The ObjVerEx wrapper is built once and reused for placeholder expansion in the URL,
            // query parameters, headers and body.
            var objVerEx = new ObjVerEx(vault, objVer);

            // Example: a URL setting "api/items/" with one parameter id=7 becomes "api/items?id=7"
            // after placeholder expansion, trimming and escaping.
            var url = ConstructUrl(settings, objVerEx);
            // This sequence is lazy, and null header entries are dropped. It is only used for GET
            // and DELETE; the body-carrying helpers rebuild the headers from settings themselves.
            var headers = settings.Headers?.Where(p => p != null).Select(p => p.ToKeyValuePair(objVerEx));
            var method = settings.Method;

            // Execute request
            switch (method)
            {
                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.GET:
                    // RequestTimeout is read as a number of seconds and wrapped in a nullable. For
                    // these settings-based calls a timeout is therefore always passed on.
                    return Get(vault, client, credentials, url, headers, new double?(settings.RequestTimeout), log);
                
                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.POST:
                    // The settings and object version are passed rather than prepared headers,
                    // because the body helper also needs them to render the body and find the
                    // content type.
                    return Post(vault, client, credentials, url, settings, objVerEx, log);
                
                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.PUT:
                    return Put(vault, client, credentials, url, settings, objVerEx, log);
                
                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.PATCH:
                    return Patch(vault, client, credentials, url, settings, objVerEx, log);
                
                case Fenleno.ExtensionKit.Common.Config.Http.HttpMethod.DELETE:
                    return Delete(vault, client, credentials, url, headers, new double?(settings.RequestTimeout), log);
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// The overload for settings: it expands placeholders in the configured URL and query
        /// parameters against the object version, then delegates to the string-based overload for
        /// the escaping and joining.
        /// </summary>
        private static string ConstructUrl(HttpSettings settings, ObjVerEx obj)
        {
            // A null object or null URL setting both yield an empty string. Surrounding whitespace
            // is trimmed so that placeholders which expand to padded text do not end up in the
            // address.
            var url = obj?.ExpandPlaceholderText(settings?.URL ?? string.Empty)?.Trim() ?? string.Empty;
            // Each non-null query parameter setting is turned into a key/value pair with its
            // placeholders expanded. When there are no settings, an empty list means no query
            // string is appended.
            var queryParams = settings?.QueryParameters?.Where(p => p != null).Select(p => p.ToKeyValuePair(obj)).ToList() ?? new List<KeyValuePair<string, string>>();

            return ConstructUrl(url, queryParams);
        }

        /// <summary>
        /// Joins a base URL and query parameters into one string. Both keys and values are escaped
        /// with Uri.EscapeDataString, and null keys or values become empty strings.
        /// </summary>
        private static string ConstructUrl(string baseUrl, IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            // The parameters are materialized once, because the sequence is enumerated twice
            // below: once by Any and once by the lazy Select inside string.Join.
            var queryParamsList = queryParams?.ToList() ?? new List<KeyValuePair<string, string>>();
            // Example: the pairs ("q", "a b") and ("x", "1") give "q=a%20b" and "x=1", since
            // EscapeDataString encodes a space as %20.
            var queryParamsStringParts = queryParamsList.Select(param => $"{Uri.EscapeDataString(param.Key ?? string.Empty)}={Uri.EscapeDataString(param.Value ?? string.Empty)}");
            // The "?" is added only when at least one parameter exists, so an empty list leaves
            // the base URL without a trailing question mark.
            var queryParamsString = queryParamsList.Any() ? $"?{string.Join("&", queryParamsStringParts)}" : string.Empty;

            // TrimEnd removes every trailing slash, not just one. For example, "api/items//" with
            // "?x=1" becomes "api/items?x=1", and a null base with no parameters becomes an empty
            // string.
            return (baseUrl ?? string.Empty).TrimEnd('/') + queryParamsString;
        }

        /// <summary>
        /// GET carries no content. It builds the request, sets headers including any
        /// authentication, sets the optional timeout and sends. The first log flag logs the request
        /// at Info level and the second logs the response body at Info level.
        /// </summary>
        private static HttpResponseMessage Get(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, IEnumerable<KeyValuePair<string, string>> headers, double? timeoutSeconds, ValueTuple<bool, bool> log)
        {
            // Construct request
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
            // Headers are set before sending because, for OAuth, SetHeaders may itself call the
            // token endpoint to obtain the access token.
            SetHeaders(vault, client, credentials, request, headers);
            // Seconds are converted to a TimeSpan only when a value is present. A null timeout is
            // still stored, as null, in the request properties.
            SetTimeout(request, timeoutSeconds == null ? null : new TimeSpan?(TimeSpan.FromSeconds(timeoutSeconds.Value)));

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// DELETE follows the same steps as GET, with no request content, only headers and the
        /// optional timeout.
        /// </summary>
        private static HttpResponseMessage Delete(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, IEnumerable<KeyValuePair<string, string>> headers, double? timeoutSeconds, ValueTuple<bool, bool> log)
        {
            // Construct request
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Delete, url);
            SetHeaders(vault, client, credentials, request, headers);
            SetTimeout(request, timeoutSeconds == null ? null : new TimeSpan?(TimeSpan.FromSeconds(timeoutSeconds.Value)));

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// POST for a rollback query: headers and timeout come from the query, and the body text
        /// and its BodyType come from the body tuple.
        /// </summary>
        private static HttpResponseMessage Post(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, ValueTuple<BodyType, string> body, HttpRollbackQuery httpRollbackQuery, ValueTuple<bool, bool> log)
        {

            // The headers are turned into a list so they can be enumerated twice: once to add them
            // to the request and once to find the Content-Type header.
            var headers = httpRollbackQuery.Headers?.ToList() ?? new List<KeyValuePair<string, string>>();
            var timeoutSeconds = httpRollbackQuery.Timeout;
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);
            SetHeaders(vault, client, credentials, request, headers);
            SetTimeout(request, timeoutSeconds == null ? null : new TimeSpan?(TimeSpan.FromSeconds(timeoutSeconds.Value)));
            // Content-Type is a content header, so TryAddWithoutValidation on the request headers
            // rejects it. It is looked up here by trimmed, lower-cased key and passed to SetBody
            // instead. When it is absent, the default pair gives a null value and SetBody picks a
            // default per body type.
            request.Content = SetBody(request, body.Item1, body.Item2, headers.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// POST for settings: the headers, timeout and body are all derived from HttpSettings, with
        /// placeholders expanded against the object version.
        /// </summary>
        private static HttpResponseMessage Post(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, HttpSettings settings, ObjVerEx obj, ValueTuple<bool, bool> log)
        {
            // Null header settings are skipped, and each remaining one is expanded against the
            // object into a key/value pair. A null settings object or null header list gives an
            // empty list.
            var headers = settings?.Headers?.Where(p => p != null).Select(p => p.ToKeyValuePair(obj))?.ToList() ?? new List<KeyValuePair<string, string>>();
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);
            SetHeaders(vault, client, credentials, request, headers);
            // A null settings object leaves the timeout unset. Otherwise RequestTimeout is taken
            // as seconds.
            SetTimeout(request, settings == null ? null : new TimeSpan?(TimeSpan.FromSeconds(settings.RequestTimeout)));
            // The body is rendered from settings, and the content type comes from the configured
            // headers for the reason given on the rollback overload.
            request.Content = SetBody(request, settings, obj, headers.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// PUT for settings: the same steps as the settings-based POST, with only the verb changed.
        /// </summary>
        private static HttpResponseMessage Put(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, HttpSettings settings, ObjVerEx obj, ValueTuple<bool, bool> log)
        {
            var headers = settings?.Headers?.Where(p => p != null).Select(p => p.ToKeyValuePair(obj))?.ToList() ?? new List<KeyValuePair<string, string>>();
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Put, url);
            SetHeaders(vault, client, credentials, request, headers);
            SetTimeout(request, settings == null ? null : new TimeSpan?(TimeSpan.FromSeconds(settings.RequestTimeout)));
            request.Content = SetBody(request, settings, obj, headers.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// PUT for a rollback query: the same steps as the rollback-based POST, with only the verb
        /// changed.
        /// </summary>
        private static HttpResponseMessage Put(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, ValueTuple<BodyType, string> body, HttpRollbackQuery httpRollbackQuery, ValueTuple<bool, bool> log)
        {
            var headers = httpRollbackQuery.Headers?.ToList() ?? new List<KeyValuePair<string, string>>();
            var timeoutSeconds = httpRollbackQuery.Timeout;
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Put, url);
            SetHeaders(vault, client, credentials, request, headers);
            SetTimeout(request, timeoutSeconds == null ? null : new TimeSpan?(TimeSpan.FromSeconds(timeoutSeconds.Value)));
            request.Content = SetBody(request, body.Item1, body.Item2, headers.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// PATCH for settings: the same steps as the settings-based POST, with the verb built from
        /// its name.
        /// </summary>
        private static HttpResponseMessage Patch(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, HttpSettings settings, ObjVerEx obj, ValueTuple<bool, bool> log)
        {
            var headers = settings?.Headers?.Where(p => p != null).Select(p => p.ToKeyValuePair(obj))?.ToList() ?? new List<KeyValuePair<string, string>>();
            // The verb is created from the string "PATCH" instead of a predefined HttpMethod
            // member. HttpMethod compares by method name, so this is the standard PATCH verb.
            var request = new HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"), url);
            SetHeaders(vault, client, credentials, request, headers);
            SetTimeout(request, settings == null ? null : new TimeSpan?(TimeSpan.FromSeconds(settings.RequestTimeout)));
            request.Content = SetBody(request, settings, obj, headers.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// PATCH for a rollback query: the same steps as the rollback-based POST, with the verb
        /// built from its name.
        /// </summary>
        private static HttpResponseMessage Patch(MFilesAPI.Vault vault, HttpClient client, Credentials credentials, string url, ValueTuple<BodyType, string> body, HttpRollbackQuery httpRollbackQuery, ValueTuple<bool, bool> log)
        {
            var headers = httpRollbackQuery.Headers?.ToList() ?? new List<KeyValuePair<string, string>>();
            var timeoutSeconds = httpRollbackQuery.Timeout;
            var request = new HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"), url);
            SetHeaders(vault, client, credentials, request, headers);
            SetTimeout(request, timeoutSeconds == null ? null : new TimeSpan?(TimeSpan.FromSeconds(timeoutSeconds.Value)));
            request.Content = SetBody(request, body.Item1, body.Item2, headers.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            // Execute request
            return ExecuteRequest(client, vault, credentials?.OAuth, request, log.Item1, log.Item2);
        }

        /// <summary>
        /// Replaces all request headers with the given ones and then adds at most one
        /// authentication header. Basic wins over ApiKey, which wins over OAuth, so only the first
        /// credential type present is used.
        /// </summary>
        private static void SetHeaders(MFilesAPI.Vault vault, HttpClient httpClient, Credentials credentials, HttpRequestMessage request, IEnumerable<KeyValuePair<string, string>> headers)
        {
            // A null request is ignored rather than reported. Otherwise all existing headers are
            // cleared first, so the request carries only what is set in this method.
            if (request == null || request.Headers == null)
            {
                return;
            }

            // Clear all headers
            request.Headers.Clear();

            // Set all headers from alias
            foreach (var header in headers ?? Array.Empty<KeyValuePair<string, string>>())
            {
                // A rejected header, such as Content-Type on request headers, is only logged at
                // Trace level and skipped, so one bad header does not stop the others from being
                // added.
                if (request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    _logger.Trace("Added http request header {HttpHeaderKey} with value {HttpHeaderValue}.", header.Key, header.Value);
                }
                else
                {
                    _logger.Trace("Could not add http request header {HttpHeaderKey} with value {HttpHeaderValue}.", header.Key, header.Value);
                }
            }

            // Check if credentials is set
            if (credentials?.Basic != null) 
            {
                // The Basic credentials supply both the header name and its value ready to use;
                // nothing is encoded here.
                request.Headers.TryAddWithoutValidation(credentials.Basic.HeaderName, credentials.Basic.HeaderValue);
            }
            else if (credentials?.ApiKey != null)
            {
                request.Headers.TryAddWithoutValidation(credentials.ApiKey.HeaderName, credentials.ApiKey.HeaderValue);
            }
            else if (credentials?.OAuth != null)
            {
                // For OAuth the header value may require a network call to the token endpoint, so
                // obtaining the token happens during header setup, before the main request is
                // sent.
                request.Headers.TryAddWithoutValidation(credentials.OAuth.AccessTokenHeader, GetAccessTokenHeaderValue(vault, httpClient, credentials.OAuth));
            }
        }

        /// <summary>
        /// Builds the OAuth header value. When AccessTokenHeaderPrefix is non-blank, it is joined
        /// to the token with one space, so a prefix "Bearer" and token "abc" give "Bearer abc".
        /// With a blank prefix the bare token is returned.
        /// </summary>
        private static string GetAccessTokenHeaderValue(MFilesAPI.Vault vault, HttpClient httpClient, OAuth2Credentials oAuth2Credentials)
        {
            _logger.Trace("Fetching OAuth access token.");

            if (string.IsNullOrWhiteSpace(oAuth2Credentials?.AccessTokenHeaderPrefix))
            {
                return GetOrCreateOAuthAccessToken(vault, httpClient, oAuth2Credentials);
            }

            // When no token can be obtained and a prefix is set, the result is the prefix followed
            // by a single space.
            return $"{oAuth2Credentials.AccessTokenHeaderPrefix} {GetOrCreateOAuthAccessToken(vault, httpClient, oAuth2Credentials)}";
        }

        /// <summary>
        /// Returns the first valid access token found, trying each source in order: the in-memory
        /// token, tokens loaded from NVS, a refresh-token grant when UseRefreshTokens is set, and
        /// finally a direct token request. Returns null only when the direct request yields no
        /// parsed response.
        /// </summary>
        private static string GetOrCreateOAuthAccessToken(MFilesAPI.Vault vault, HttpClient httpClient, OAuth2Credentials oAuth2Credentials)
        {
            // Use in-memory access token if not expired
            if (TryGetValidAccessTokenFromMemory(oAuth2Credentials, out var accessToken))
            {
                _logger.Trace("In-memory OAuth access token is valid.");
                return accessToken;
            }

            // Try and get access token from NVS
            _logger.Trace("In-memory OAuth access token is not valid.");
            // Tokens held in NVS are copied into the credentials object, so another call sharing
            // that object can reuse them without contacting the service.
            var storedTokens = oAuth2Credentials?.GetTokensFromStorage(vault);
            if (storedTokens != null)
            {
                _logger.Trace("Fetched OAuth access token from NVS to memory.");
                oAuth2Credentials.SetTokensFromStorage(storedTokens);
            }

            // Try and get access token from memory a second time
            if (TryGetValidAccessTokenFromMemory(oAuth2Credentials, out accessToken))
            {
                _logger.Trace("In-memory OAuth access token is valid.");
                return accessToken;
            }

            // Try and fetch a new access token from the authorization service using the refresh token
            _logger.Trace("In-memory OAuth access token is not valid.");
            // The refresh step runs only when refresh tokens are enabled, and it falls through to
            // the direct request if no refresh token exists, the call fails, or
            // SetTokensFromResponse reports false.
            if (oAuth2Credentials != null)
            {
                if (oAuth2Credentials.UseRefreshTokens)
                {
                    var accessTokenResponse = GetNewAccessTokenFromServiceUsingRefreshToken(httpClient, oAuth2Credentials);
                    if (accessTokenResponse != null)
                    {
                        if (oAuth2Credentials.SetTokensFromResponse(accessTokenResponse))
                        {
                            _logger.Trace("Fetched OAuth access token from service using refresh token.");
                            // A token obtained through the refresh grant is written to NVS before
                            // being returned, so the stored copy matches the one in memory.
                            oAuth2Credentials.StoreAccessTokenToNvs(vault);

                            return oAuth2Credentials.AccessToken;
                        }
                    }
                }
            }

            // Fetch a new access token from the service (if refresh token did not work, or is being used)
            var accessTokenResponsePayload = GetNewAccessTokenFromServiceDirectly(httpClient, oAuth2Credentials);
            // When the direct request fails or its response cannot be parsed, there is no token,
            // and the OAuth header gets a null or prefix-only value.
            if (accessTokenResponsePayload == null)
            {
                return null;
            }

            // Update credentials with new access token from service
            if (oAuth2Credentials != null && oAuth2Credentials.SetTokensFromResponse(accessTokenResponsePayload))
            {
                // NVS is updated only when SetTokensFromResponse reports success. Otherwise the
                // token already held in memory, if any, is returned unchanged.
                _logger.Trace("Fetched OAuth access token from service directly.");
                oAuth2Credentials.StoreAccessTokenToNvs(vault);
            }

            return oAuth2Credentials?.AccessToken;
        }

        /// <summary>
        /// A token counts as usable only if it is non-blank and HasAccessTokenExpired reports
        /// false. The out value stays null whenever false is returned.
        /// </summary>
        private static bool TryGetValidAccessTokenFromMemory(OAuth2Credentials oAuth2Credentials, out string accessToken)
        {
            accessToken = null;

            if (string.IsNullOrWhiteSpace(oAuth2Credentials?.AccessToken) || oAuth2Credentials.HasAccessTokenExpired())
            {
                return false;
            }
            
            accessToken = oAuth2Credentials.AccessToken;
            return true;
        }

        /// <summary>
        /// Requests a new token with the refresh_token grant. Returns null without any network call
        /// when no refresh token is held.
        /// </summary>
        private static JObject GetNewAccessTokenFromServiceUsingRefreshToken(HttpClient httpClient, OAuth2Credentials oAuth2Credentials)
        {
            if (string.IsNullOrWhiteSpace(oAuth2Credentials?.RefreshToken))
            {
                return null;
            }

            try
            {
                _logger.Trace("Fetching new access token using existing refresh token.");
                var refreshTokenRequest = ConstructRefreshTokenRequest(oAuth2Credentials);

                // Exceptions from building the request or parsing JSON are caught and logged as a
                // warning, so a failed refresh falls back to the direct token request instead of
                // failing the caller.
                return GetNewAccessTokenFromService(httpClient, refreshTokenRequest);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Could not parse access token from service response.");
                return null;
            }
        }

        /// <summary>
        /// Requests a new token using the configured grant type and credentials. Any exception is
        /// logged and turned into null, like in the refresh path.
        /// </summary>
        private static JObject GetNewAccessTokenFromServiceDirectly(HttpClient httpClient, OAuth2Credentials oAuth2Credentials)
        {
            try
            {
                _logger.Trace("Fetching new access token directly.");
                var accessTokenRequest = ConstructAccessTokenRequest(oAuth2Credentials);

                return GetNewAccessTokenFromService(httpClient, accessTokenRequest);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Could not parse access token from service response.");
                return null;
            }
        }

        /// <summary>
        /// Sends a prepared token request and parses the response body as a JSON object. A missing
        /// request, a transport error or a non-success status all yield null.
        /// </summary>
        private static JObject GetNewAccessTokenFromService(HttpClient httpClient, HttpRequestMessage authRequest)
        {
            if (authRequest == null)
            {
                _logger.Trace("Access token has not been acquired. Access token request has not been constructed properly.");
                return null;
            }

            // Both the content and the success flag are checked, because an error response can
            // still have a body that must not be treated as a token.
            var content = TryExecuteAccessTokenRequest(httpClient, authRequest, out var isSuccess);
            if (content == null || !isSuccess)
            {
                _logger.Trace("Access token has not been acquired. Access token request did not return successful response.");
                return null;
            }

            using (var jsonReader = new JsonTextReader(new StringReader(content)))
            {
                // Date parsing is turned off so date-like strings in the token response stay
                // strings instead of being converted to DateTime values.
                jsonReader.DateParseHandling = DateParseHandling.None;
                
                // JObject.Load throws when the payload is not a JSON object. The calling fetch
                // methods catch that and return null.
                return JObject.Load(jsonReader);
            }
        }

        /// <summary>
        /// Builds the form-encoded POST to the authorization endpoint for a direct token request.
        /// grant_type and scope are sent only when they are non-blank.
        /// </summary>
        private static HttpRequestMessage ConstructAccessTokenRequest(OAuth2Credentials oAuth2Credentials)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, oAuth2Credentials?.AuthorizationEndpoint);

            var accessTokenRequestBody = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.GrantType))
            {
                accessTokenRequestBody.Add("grant_type", oAuth2Credentials.GrantType);
            }

            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.Scope))
            {
                accessTokenRequestBody.Add("scope", oAuth2Credentials.Scope);
            }

            // SendCredentialsAs decides where the client credentials go: in the form body or in a
            // Basic Authorization header. A null value, or any value other than these two, adds no
            // credentials.
            switch (oAuth2Credentials?.SendCredentialsAs)
            {
                case null:
                    break;

                case OAuth2Credentials.CredentialsLocation.RequestBody:
                    AddAuthToAccessTokenRequestBody(oAuth2Credentials, accessTokenRequestBody);
                    break;

                case OAuth2Credentials.CredentialsLocation.BasicAuthHeader:
                    AddAuthToAccessTokenRequestHeader(oAuth2Credentials, request);
                    break;
            }

            // The form content is set after the switch, so any credentials added to the dictionary
            // in the RequestBody case are included in the encoded body.
            request.Content = new FormUrlEncodedContent(accessTokenRequestBody);

            return request;
        }

        /// <summary>
        /// Builds the refresh request. It always sends grant_type=refresh_token with the stored
        /// refresh token, plus client credentials placed according to SendCredentialsAs.
        /// </summary>
        private static HttpRequestMessage ConstructRefreshTokenRequest(OAuth2Credentials oAuth2Credentials)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, oAuth2Credentials?.AuthorizationEndpoint);

            var refreshTokenRequestBody = new Dictionary<string, string>()
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", oAuth2Credentials?.RefreshToken },
            };
            
            switch (oAuth2Credentials?.SendCredentialsAs)
            {
                case null:
                    break;

                case OAuth2Credentials.CredentialsLocation.RequestBody:
                    AddAuthToAccessTokenRequestBody(oAuth2Credentials, refreshTokenRequestBody);
                    break;

                case OAuth2Credentials.CredentialsLocation.BasicAuthHeader:
                    AddAuthToAccessTokenRequestHeader(oAuth2Credentials, request);
                    break;
            }

            request.Content = new FormUrlEncodedContent(refreshTokenRequestBody);

            return request;
        }

        /// <summary>
        /// Adds an HTTP Basic Authorization header for the token request. Username and password are
        /// preferred, and client id and secret are used only when the username pair is incomplete.
        /// Each pair needs both parts non-blank.
        /// </summary>
        private static void AddAuthToAccessTokenRequestHeader(OAuth2Credentials oAuth2Credentials, HttpRequestMessage request)
        {
            string basicAuthEncoded = null;

            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.Username) && !string.IsNullOrWhiteSpace(oAuth2Credentials?.Password))
            {
                // The pair is joined with a colon, UTF-8 encoded and Base64 encoded. For example,
                // "u" and "p" become "u:p", which encodes to "dTpw".
                basicAuthEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{oAuth2Credentials.Username}:{oAuth2Credentials.Password}"));
            }

            if (string.IsNullOrWhiteSpace(basicAuthEncoded) && !string.IsNullOrWhiteSpace(oAuth2Credentials?.ClientId) && !string.IsNullOrWhiteSpace(oAuth2Credentials?.ClientSecret))
            {
                basicAuthEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{oAuth2Credentials.ClientId}:{oAuth2Credentials.ClientSecret}"));
            }

            if (!string.IsNullOrWhiteSpace(basicAuthEncoded))
            {
                // When neither pair is complete, no Authorization header is added and the token
                // endpoint receives no Basic credentials.
                request?.Headers?.TryAddWithoutValidation("Authorization", $"Basic {basicAuthEncoded}");
            }
        }

        /// <summary>
        /// Adds each non-blank credential field to the form body as its own OAuth form field. The
        /// keys are distinct from grant_type, scope and refresh_token, so Dictionary.Add does not
        /// meet a duplicate key from the request builders.
        /// </summary>
        private static void AddAuthToAccessTokenRequestBody(OAuth2Credentials oAuth2Credentials, IDictionary<string, string> body)
        {
            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.ClientId))
            {
                body?.Add("client_id", oAuth2Credentials.ClientId);
            }

            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.ClientSecret))
            {
                body?.Add("client_secret", oAuth2Credentials.ClientSecret);
            }

            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.Username))
            {
                body?.Add("username", oAuth2Credentials.Username);
            }

            if (!string.IsNullOrWhiteSpace(oAuth2Credentials?.Password))
            {
                body?.Add("password", oAuth2Credentials.Password);
            }
        }

        /// <summary>
        /// Wraps the token call so that transport errors, such as a failed connection or timeout
        /// from SendAsync, are logged and returned as null with a false status instead of
        /// propagating.
        /// </summary>
        private static string TryExecuteAccessTokenRequest(HttpClient httpClient, HttpRequestMessage request, out bool isSuccessStatusCode)
        {
            try
            {
                return ExecuteAccessTokenRequest(httpClient, request, out isSuccessStatusCode);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error executing OAuth authorization HTTP {HttpMethod} request {HttpRequestUrl}", request?.Method, request?.RequestUri);
            }

            // The out parameter must be assigned on the exception path, because the throwing call
            // never set it.
            isSuccessStatusCode = false;

            return null;
        }

        /// <summary>
        /// Sends the token request synchronously and returns the raw body whatever the status code.
        /// The success flag tells the caller whether that body can be trusted as a token response.
        /// </summary>
        private static string ExecuteAccessTokenRequest(HttpClient httpClient, HttpRequestMessage request, out bool isSuccessStatusCode)
        {
            _logger.Trace("Executing OAuth authorization HTTP {HttpMethod} request {HttpRequestUrl}", request?.Method, request?.RequestUri);
            // ConfigureAwait(false) before blocking on GetResult keeps the continuation off any
            // captured synchronization context, so blocking here does not wait on a context that
            // is itself blocked.
            var response = httpClient?.SendAsync(request)?.ConfigureAwait(false).GetAwaiter().GetResult();
            isSuccessStatusCode = response?.IsSuccessStatusCode ?? false;

            // The body is read even on failure so the warning below can include the service's
            // error response.
            var content = response?.Content?.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            if (isSuccessStatusCode)
            {
                _logger.Trace("OAuth authorization HTTP {HttpMethod} request {HttpRequestUrl} returned status code {HttpStatusCode}", request?.Method, request?.RequestUri, response?.StatusCode);
            }
            else
            {
                _logger.Warn("OAuth authorization HTTP {HttpMethod} request {HttpRequestUrl} returned status code {HttpStatusCode} and response {HttpResponse}", request?.Method, request?.RequestUri, response?.StatusCode, content);
            }

            return content;
        }

        /// <summary>
        /// Renders the request body from settings and the object version, then delegates to the
        /// overload that builds the content by body type.
        /// </summary>
        private static HttpContent SetBody(HttpRequestMessage request, HttpSettings settings, ObjVerEx obj, string contentType)
        {
            // A null settings object is replaced with a default HttpSettings, so BodyType and the
            // body rendering use that type's defaults instead of throwing.
            settings = settings ?? new HttpSettings();

            var body = settings.GetBody(obj, settings.RemoveEmptyBodyElements);
            return SetBody(request, settings.BodyType, body, contentType);
        }

        /// <summary>
        /// Builds the HTTP content for a body type. Any failure, including an invalid content type,
        /// null body text or an unknown body type, is rethrown as an InvalidOperationException that
        /// keeps the original as its inner exception.
        /// </summary>
        private static HttpContent SetBody(HttpRequestMessage request, BodyType bodyType, string body, string contentType)
        {
            try
            {
                if (request == null)
                {
                    return null;
                }

                // A blank content type counts as absent, so each body type falls back to its own
                // default media type.
                var inputContentType = string.IsNullOrWhiteSpace(contentType) ? null : contentType;
                HttpContent content;

                switch (bodyType)
                {
                    // An empty StringContent keeps its default text/plain media type; the supplied
                    // content type is not applied here.
                    case BodyType.None:
                        return new StringContent(string.Empty);

                    case BodyType.FormUrlEncoded:
                        // The body text must be JSON that Json.NET reads as a list of key/value
                        // pairs, such as [{"Key":"a","Value":"1"}], which is encoded as a=1. The
                        // supplied content type is ignored, because FormUrlEncodedContent sets its
                        // own.
                        return new FormUrlEncodedContent(JsonConvert.DeserializeObject<IEnumerable<KeyValuePair<string, string>>>(body));

                    case BodyType.Json:
                    case BodyType.Raw:
                        _logger.Trace("Body: {HttpBody}", body);

                        content = new StringContent(body);

                        if (content.Headers != null)
                        {
                            // MediaTypeHeaderValue.Parse throws on malformed input. Without a
                            // configured type, Json and Raw bodies are both labelled
                            // application/json.
                            content.Headers.ContentType = MediaTypeHeaderValue.Parse(inputContentType ?? "application/json");
                        }

                        return content;

                    case BodyType.Xml:
                        _logger.Trace("Body: {HttpBody}", body);

                        var xmlContent = new StringContent(body);
                        if (xmlContent.Headers != null)
                        {
                            // Xml bodies default to application/xml unless a Content-Type header
                            // was configured.
                            xmlContent.Headers.ContentType = MediaTypeHeaderValue.Parse(inputContentType ?? "application/xml");
                        }

                        return xmlContent;

                    // Binary breaks out of the switch and is handled below the switch as string
                    // content.
                    case BodyType.Binary:
                        _logger.Trace("Body: {HttpBody}", body);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(bodyType), $"Unrecognized body type '{bodyType}'.");
                }

                // Set content type as last resort
                var binaryContent = new StringContent(body);
                // The media type is replaced only when one was configured. Otherwise StringContent
                // keeps its default text/plain with UTF-8 charset.
                if (!string.IsNullOrWhiteSpace(inputContentType))
                {
                    if (binaryContent.Headers != null)
                    {
                        binaryContent.Headers.ContentType = MediaTypeHeaderValue.Parse(inputContentType);
                    }
                }

                return binaryContent;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error setting http request body.", ex);
            }
        }

        /// <summary>
        /// Stores the timeout in the request's property bag under the key RequestTimeout.
        /// HttpClient does not read request properties itself, so the value only takes effect if a
        /// handler in the client pipeline reads this key.
        /// </summary>
        private static void SetTimeout(HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                // Unlike the header and body helpers, a null request is an error here and throws.
                throw new ArgumentNullException(nameof(request));
            }

            if (request.Properties != null)
            {
                // A null timeout is stored as null, replacing any earlier value under this key.
                request.Properties["RequestTimeout"] = timeout;
            }
        }

        /// <summary>
        /// Sends the main request synchronously and logs it. The credentials parameter is only the
        /// OAuth part of the caller's credentials, and it is used only when the service rejects the
        /// request.
        /// </summary>
        private static HttpResponseMessage ExecuteRequest(HttpClient client, MFilesAPI.Vault vault, OAuth2Credentials credentials, HttpRequestMessage request, bool logRequest, bool logResponse)
        {
            // With request logging on, the method, URL and full body are logged at Info level.
            // Otherwise only the method and URL are logged at Trace level.
            if (logRequest)
            {
                _logger.Info("Executing {RequestType} http request \n{Request} \nwith body \n{RequestBody}.", request?.Method, request?.RequestUri?.ToString(), SafelyReadContent(request));
            }
            else
            {
                _logger.Trace("Executing {RequestType} http request \n{Request}.", request?.Method, request?.RequestUri?.ToString());
            }

            // A null client gives a null response. Exceptions from SendAsync are not caught here,
            // so they reach the caller of Invoke.
            var response = client?.SendAsync(request)?.ConfigureAwait(false).GetAwaiter().GetResult();

            // On 401 or 403, ClearTokens is called on the OAuth credentials with the vault. This
            // happens whichever authentication header the request actually carried.
            if (response != null && (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || response.StatusCode == System.Net.HttpStatusCode.Forbidden))
            {
                // If bad authentication, clear tokens
                credentials?.ClearTokens(vault);
            }

            // The body is read even when it will not be logged. SendAsync buffers the response by
            // default, so the caller can still read the content afterwards.
            var content = response?.Content?.ReadAsStringAsync()?.ConfigureAwait(false).GetAwaiter()
                .GetResult();

            if (logResponse)
            {
                _logger.Info("Received http response {HttpStatusCode}: \n{HttpResponse}", response?.StatusCode, content);
            }
            else
            {
                _logger.Trace("Received http response {HttpStatusCode}", response?.StatusCode);
            }

            // The response is returned whatever its status code, so callers must check
            // IsSuccessStatusCode themselves.
            return response;
        }

        /// <summary>
        /// Reads the request body as text for logging without using it up. Returns null when there
        /// is no request or no content.
        /// </summary>
        private static string SafelyReadContent(HttpRequestMessage request)
        {
            // Blocking on Result is used here without ConfigureAwait.
            var contentStream = request?.Content?.ReadAsStreamAsync()?.Result;
            if (contentStream == null)
            {
                return null;
            }

            // The reader is not disposed, because disposing it would also close the content stream
            // that is about to be sent.
            var body = new StreamReader(contentStream).ReadToEnd();
            // The stream is rewound to the start so that SendAsync transmits the whole body rather
            // than nothing after the logging read.
            contentStream.Seek(0, SeekOrigin.Begin);

            return body;
        }
    }
}
