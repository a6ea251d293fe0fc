using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Fenleno.ExtensionKit.VAF.Config.Http;
using Fenleno.ExtensionKit.VAF.Integrations.HttpIntegration.HttpBodies;
using HttpMethod = Fenleno.ExtensionKit.VAF.Config.Http.HttpMethod;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Integrations 
{
    public static class HttpIntegrations
    {
        /// <summary>
        /// This method invokes the HTTP request based on the settings provided for an object in M-Files.
        /// </summary>
        /// <param name="client">The <see cref="HttpClient"/> used for the HTTP requests.</param>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP integration</param>
        /// <param name="objVer">The <see cref="ObjVer"/> to replace any text with the properties defined on the M-Files Object</param>
        /// <param name="vault">The <see cref="Vault"/> to replace the properties of the M-Files Object</param>
        /// <param name="logRequest">Defines to log HTTP request.</param>
        /// <param name="logResponse">Defines to log HTTP response.</param>
        /// <returns>The result of the executed HTTP request. It returns null when an HTTP method has not been defined in the settings param.</returns>
        public static string Invoke(HttpClient client, HttpSettings settings, ObjVer objVer, Vault vault, bool logRequest, bool logResponse)
        {
            // Any missing argument returns null without sending a request, the same result as an
            // unknown method, so callers cannot tell the two apart.
            if (client == null || settings == null || objVer== null || vault == null)
            {
                return null;
            }

            var obj = new ObjVerEx(vault, objVer);

            var url = ConstructUrl(settings, obj);
            // The selection is deferred, so placeholder expansion for headers runs each time the
            // sequence is enumerated.
            var headers = settings.Headers?.Select(p => p.ToKeyValuePair(obj));

            // GET and DELETE are sent without a body; only POST and PUT build one from the record.
            switch (settings.Method)
            {
                case HttpMethod.GET:
                    return Get(client, url, headers, settings, logRequest, logResponse);
                case HttpMethod.POST:
                    return Post(client, url, headers, settings, obj, logRequest, logResponse);
                case HttpMethod.PUT:
                    return Put(client, url, headers, settings, obj, logRequest, logResponse);
                case HttpMethod.DELETE:
                    return Delete(client, url, headers, settings, logRequest, logResponse);
                default:
                    return null;
            }
        }

        /// <summary>
        /// This method constructs the URL including all the query parameters.
        /// </summary>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP integration</param>
        /// <param name="obj">The <see cref="ObjVerEx"/> to replace any text with the properties defined on the M-Files Object</param>
        /// <returns></returns>
        private static string ConstructUrl(HttpSettings settings, ObjVerEx obj)
        {
            // Placeholders in the URL are expanded from the record's properties before trimming. A
            // null result becomes an empty URL.
            var url = obj?.ExpandPlaceholderText(settings.URL)?.Trim();

            if (url == null)
            {
                url = string.Empty;
            }

            var paramList = settings.QueryParameters
                ?.Select(p => p.ToKeyValuePair(obj))
                ?.ToList() 
                ?? new List<KeyValuePair<string, string>>();

            // Keys and values are percent-escaped one by one and joined with "&", for example a
            // pair ("q", "a b") gives "?q=a%20b". With no parameters nothing is appended.
            var paramString = paramList.Any() 
                ? "?" + string.Join("&", paramList.Select(param => System.Uri.EscapeDataString(param.Key) + "=" + System.Uri.EscapeDataString(param.Value))) 
                : string.Empty;

            return url.TrimEnd('/') + paramString;
        }

        /// <summary>
        /// This methods perform the GET HTTP request.
        /// </summary>
        /// <param name="client">The <see cref="HttpClient"/> used for the HTTP requests.</param>
        /// <param name="url">The target URL of the request.</param>
        /// <param name="headers">The headers of the HTTP request.</param>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP integration</param>
        /// <param name="logRequest">Defines to log HTTP request.</param>
        /// <param name="logResponse">Defines to log HTTP response.</param>
        /// <returns>The result of the executed HTTP request.</returns>
        private static string Get(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers, HttpSettings settings, bool logRequest, bool logResponse)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);

            SetHeaders(request, headers);

            // RequestTimeout is taken as seconds, for example 30 becomes a TimeSpan of 00:00:30.
            SetTimeout(request, settings == null
                ? default(TimeSpan?)
                : TimeSpan.FromSeconds(settings.RequestTimeout));

            return ExecuteRequest(client, request, logRequest, logResponse);
        }

        /// <summary>
        /// This methods perform the DELETE HTTP request.
        /// </summary>
        /// <param name="client">The <see cref="HttpClient"/> used for the HTTP requests.</param>
        /// <param name="url">The target URL of the request.</param>
        /// <param name="headers">The headers of the HTTP request.</param>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP integration</param>
        /// <param name="logRequest">Defines to log HTTP request.</param>
        /// <param name="logResponse">Defines to log HTTP response.</param>
        /// <returns>The result of the executed HTTP request.</returns>
        private static string Delete(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers, HttpSettings settings, bool logRequest, bool logResponse)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Delete, url);

            SetHeaders(request, headers);

            SetTimeout(request, settings == null
                ? default(TimeSpan?)
                : TimeSpan.FromSeconds(settings.RequestTimeout));

            return ExecuteRequest(client, request, logRequest, logResponse);
        }
        
        /// <summary>
        /// This methods perform the POST HTTP request.
        /// </summary>
        /// <param name="client">The <see cref="HttpClient"/> used for the HTTP requests.</param>
        /// <param name="url">The target URL of the request.</param>
        /// <param name="headers">The headers of the HTTP request.</param>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP integration</param>
        /// <param name="obj">The <see cref="ObjVerEx"/> to replace any text with the properties defined on the M-Files Object</param>
        /// <param name="logRequest">Defines to log HTTP request.</param>
        /// <param name="logResponse">Defines to log HTTP response.</param>
        /// <returns>The result of the executed HTTP request.</returns>
        private static string Post(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers, HttpSettings settings, ObjVerEx obj, bool logRequest, bool logResponse)
        {
            // The headers are materialised once because the sequence is used twice, to set the
            // headers and to find the content type, and each enumeration would otherwise expand
            // placeholders again.
            var headerList = headers?.ToList() 
                ?? new List<KeyValuePair<string, string>>();
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);

            SetHeaders(request, headerList);

            SetTimeout(request, settings == null
                ? default(TimeSpan?)
                : TimeSpan.FromSeconds(settings.RequestTimeout));

            // The body's media type comes from a configured "content-type" header, matched without
            // regard to case or surrounding spaces, for example " Content-Type " matches. Only the
            // first match is used, and when there is none the value is null and SetBody falls back
            // to its default.
            request.Content = SetBody(request, settings, obj, headerList.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            return ExecuteRequest(client, request, logRequest, logResponse);
        }

        /// <summary>
        /// This methods perform the PUT HTTP request.
        /// </summary>
        /// <param name="client">The <see cref="HttpClient"/> used for the HTTP requests.</param>
        /// <param name="url">The target URL of the request.</param>
        /// <param name="headers">The headers of the HTTP request.</param>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP integration</param>
        /// <param name="obj">The <see cref="ObjVerEx"/> to replace any text with the properties defined on the M-Files Object</param>
        /// <param name="logRequest">Defines to log HTTP request.</param>
        /// <param name="logResponse">Defines to log HTTP response.</param>
        /// <returns>The result of the executed HTTP request.</returns>
        private static string Put(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers, HttpSettings settings, ObjVerEx obj, bool logRequest, bool logResponse)
        {
            var headerList = headers?.ToList()
                ?? new List<KeyValuePair<string, string>>();
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Put, url);

            SetHeaders(request, headerList);

            SetTimeout(request, settings == null
                ? default(TimeSpan?)
                : TimeSpan.FromSeconds(settings.RequestTimeout));

            request.Content = SetBody(request, settings, obj, headerList?.FirstOrDefault(h => h.Key?.ToLower().Trim() == "content-type").Value);

            return ExecuteRequest(client, request, logRequest, logResponse);
        }

        /// <summary>
        /// This method sets the headers to the request.
        /// </summary>
        /// <param name="request">The <see cref="HttpRequestMessage"/> to have the request headers set.</param>
        /// <param name="headers">The headers to be set to the request.</param>
        private static void SetHeaders(HttpRequestMessage request, IEnumerable<KeyValuePair<string, string>> headers)
        {
            if (request?.Headers == null)
            {
                return;
            }
            // Clearing first means the request carries only the configured headers. A header that
            // the request headers refuse, such as a content header, is skipped and only logged at
            // verbose level.
            request.Headers.Clear();
            foreach (var h in headers ?? new KeyValuePair<string, string>[0])
            {
                // The value shown in the log is masked for credential-like names, but the real
                // value is still sent.
                var shownValue = IsSensitiveHeader(h.Key) ? "***" : h.Value;
                if (request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    Serilog.Log.Verbose("Added http request header {HttpHeaderKey} with value {HttpHeaderValue}.", h.Key, shownValue);
                else
                    Serilog.Log.Verbose("Could not add http request header {HttpHeaderKey} with value {HttpHeaderValue}.", h.Key, shownValue);
            }
        }

        /// <summary>
        /// This method tells whether a header usually carries credentials.
        /// </summary>
        /// <param name="key">The header name.</param>
        /// <returns>True when the header value should not be written to the log.</returns>
        private static bool IsSensitiveHeader(string key)
        {
            var k = key?.ToLower() ?? string.Empty;
            // The match is a substring test on the lower-cased name, so names such as "X-Api-Key"
            // or "Set-Cookie" are also masked. A null name is treated as empty and is not
            // sensitive.
            return k.Contains("authorization") || k.Contains("token") || k.Contains("key") || k.Contains("secret") || k.Contains("cookie");
        }

        /// <summary>
        /// This method sets the HTTP request body contents of a POST or PUT HTTP request.
        /// </summary>
        /// <param name="request">The <see cref="HttpRequestMessage"/> to have the content set.</param>
        /// <param name="settings">The <see cref="HttpSettings"/> used to define the HTTP request body.</param>
        /// <param name="obj">The <see cref="ObjVerEx"/> to replace any text on the body content with the properties defined on the M-Files Object</param>
        /// <param name="contentType">The type of content on the HTTP request body.</param>
        /// <returns>The <see cref="HttpContent"/> of the HTTP request body.</returns>
        private static HttpContent SetBody(HttpRequestMessage request, HttpSettings settings, ObjVerEx obj, string contentType)
        {
            try
            {
                if (request == null)
                {
                    return null;
                }
                // Missing settings are replaced with defaults, so the body type used is whatever a
                // new HttpSettings holds.
                settings = settings ?? new HttpSettings();
                // A blank content type counts as none, so Json and Xml fall back to their defaults
                // and Raw gets no content type.
                contentType = string.IsNullOrWhiteSpace(contentType) ? null : contentType;

                string text;
                string xmlBody;
                string rawBody;
                switch (settings.BodyType)
                {
                    case BodyType.None:
                        // With no body type an empty string content is still attached.
                        return new StringContent(string.Empty);

                    case BodyType.FormUrlEncoded:
                        // Form pairs are expanded from the record's properties and encoded by
                        // FormUrlEncodedContent.
                        return new FormUrlEncodedContent(settings.FormUrlEncoded?.Select(p => p.ToKeyValuePair(obj)));

                    case BodyType.Json:
                        text = new JsonBody(obj, settings.JsonBody, settings.JsonBodyVariables)?.Text;
                        Serilog.Log.Verbose("Body: {HttpBody}", text);
                        var jsonBody = new StringContent(text);
                        jsonBody.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType ?? "application/json");
                        return jsonBody;

                    case BodyType.Xml:
                        xmlBody = new XmlBody(obj, settings.XmlBody, settings.XmlBodyVariables)?.Text;
                        Serilog.Log.Verbose("Body: {HttpBody}", xmlBody);
                        var xmlBodyContent = new StringContent(xmlBody);
                        xmlBodyContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType ?? "application/xml");
                        return xmlBodyContent;

                    case BodyType.Raw:
                        rawBody = new RawBody(obj, settings.RawBody, settings.RawBodyVariables)?.Text;
                        Serilog.Log.Verbose("Body: {HttpBody}", rawBody);
                        var rawBodyContent = new StringContent(rawBody);

                        if (!string.IsNullOrWhiteSpace(contentType))
                        {
                            rawBodyContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
                        }

                        return rawBodyContent;
                    
                    default:
                        // An unknown body type is reported here and then wrapped by the catch
                        // below, so callers always see the outer "Error setting http request
                        // body." exception with the real cause as its inner exception.
                        throw new ArgumentOutOfRangeException("BodyType", $"Unrecognized body type '{settings.BodyType}'.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error setting http request body.", ex);
            }
        }

        /// <summary>
        /// This method sets the request timeout
        /// </summary>
        /// <param name="request">The <see cref="HttpRequestMessage"/> having the request timeout set.</param>
        /// <param name="timeout">The timeout to be set on the request.</param>
        private static void SetTimeout(HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (request.Properties != null)
            {
                // The timeout is stored as a request property under the key "RequestTimeout"
                // instead of on the client, so one shared HttpClient can serve requests with
                // different timeouts. It has an effect only if a handler in the client's pipeline
                // reads this key; a null value is stored when settings were missing.
                request.Properties["RequestTimeout"] = timeout;
            }
        }

        /// <summary>
        /// This method sends the HTTP request and returns the result as string.
        /// </summary>
        /// <param name="request">The <see cref="HttpRequestMessage"/> to be sent</param>
        /// <param name="client">The <see cref="HttpClient"/> to be used to send the request</param>
        /// <param name="logRequest">Defines to log HTTP request.</param>
        /// <param name="logResponse">Defines to log HTTP response.</param>
        /// <returns>The result of the executed HTTP request.</returns>
        private static string ExecuteRequest(HttpClient client, HttpRequestMessage request, bool logRequest, bool logResponse)
        {
            if (logRequest)
            {
                // Reading the body for the log consumes its stream, so SafelyReadContent rewinds
                // it afterwards.
                Serilog.Log.Information("Executing http request \n{Request} \nwith body \n{RequestBody}.", request?.ToString(), SafelyReadContent(request));
            }
            // The request is sent synchronously by blocking on the task. ConfigureAwait(false)
            // keeps the continuation off the captured context, so a caller running on a context
            // that allows only one thread at a time does not deadlock while waiting. When client
            // is null the result is null and nothing is sent.
            HttpResponseMessage response = client?.SendAsync(request)?.ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
            // The response body is read as a string regardless of the status code, so an error
            // response returns its body just like a success. A null response or content gives
            // null.
            var responseContent = response?.Content?.ReadAsStringAsync()?.ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
            if (logResponse) 
            {
                Serilog.Log.Information("Received http response {HttpStatusCode}: \n{HttpResponse}", response?.StatusCode, responseContent);
            }
            return responseContent;
        }

        /// <summary>
        /// This method reads the HTTP request body content as string
        /// </summary>
        /// <param name="request">The <see cref="HttpRequestMessage"/> used to read the request content body</param>
        /// <returns>The result of the read request content body.</returns>
        private static string SafelyReadContent(HttpRequestMessage request)
        {
            var requestContent = request?.Content?.ReadAsStreamAsync()?.Result;
            if (requestContent == null)
            {
                return null;
            }
            string readToEnd = new System.IO.StreamReader(requestContent).ReadToEnd();
            // The body was just read to its end for logging; rewinding lets the same content be
            // sent afterwards. Without this, a request logged with logRequest could go out with
            // the stream already at its end.
            requestContent.Seek(0L, System.IO.SeekOrigin.Begin);
            return readToEnd;
        }
    }
}
