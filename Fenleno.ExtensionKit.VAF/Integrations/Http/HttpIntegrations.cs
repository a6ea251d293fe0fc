/*
 * Sends an HTTP request built from configuration for one M-Files object version and turns the text
 * reply into a property value. Invoke builds an ObjVerEx for the object, expands placeholders in
 * the URL, query parameters, headers and body, then sends GET, POST, PUT or DELETE and blocks
 * until the reply text is read. HttpResultToTypedValue separately parses that text by the target
 * property's data type and hands the result to the common integration code to build a TypedValue.
 * Request headers are written onto the client's DefaultRequestHeaders, so they are state shared by
 * every request made through the same HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Integrations.Http.Config;
using Fenleno.ExtensionKit.VAF.Integrations.Common.Config;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Integrations.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using Serilog;
using HttpMethod = Fenleno.ExtensionKit.VAF.Integrations.Http.Config.HttpMethod;

namespace Fenleno.ExtensionKit.VAF.Integrations.Http
{
    public static class HttpIntegrations
    {
        /// <summary>
        /// Invokes the http request and returns the response body.
        /// </summary>
        public static string Invoke(HttpClient client, HttpSettings settings, ObjVer objVer, Vault vault)
        {
            // Any null input makes the call return null without sending a request.
            if (client == null || settings == null || objVer == null || vault == null)
                return null;

            var obj = new ObjVerEx(vault, objVer);

            var url = ConstructUrl(settings, obj);
            // Select is deferred, so each header's placeholders are expanded only when SetHeaders
            // enumerates them; a null Headers list stays null, which SetHeaders treats as no
            // headers.
            var headers = settings.Headers?.Select(p => p.ToKeyValuePair(obj)); ;

            switch (settings.Method)
            {
                case HttpMethod.GET:    return Get(client, url, headers);
                case HttpMethod.POST:   return Post(client, url, headers, settings, obj);
                case HttpMethod.PUT:    return Put(client, url, headers, settings, obj);
                case HttpMethod.DELETE: return Delete(client, url, headers);
            }

            // A method outside the four handled cases sends nothing and yields null.
            return null;
        }

        /// <summary>
        /// Creates the url including substituting the placeholders and creating the query string.
        /// </summary>
        private static string ConstructUrl(HttpSettings settings, ObjVerEx obj)
        {
            var url = obj.ExpandPlaceholderText(settings.URL)?.Trim();
            var parameters = settings.QueryParameters?.Select(p => p.ToKeyValuePair(obj));
            // Keys and values are escaped with Uri.EscapeDataString; for example, parameter q with
            // value "a b" becomes "?q=a%20b", while a null or empty parameter list adds no "?" at
            // all.
            var querystring = parameters != null && parameters.Any() ? "?" + string.Join("&", parameters.Select(param => Uri.EscapeDataString(param.Key) + "=" + Uri.EscapeDataString(param.Value))) : string.Empty;

            return url.TrimEnd('/') + querystring;
        }

        /// <summary>
        /// Takes the result from the http endpoint and tries to convert it back to the correct type.
        /// </summary>
        public static TypedValue HttpResultToTypedValue(string httpResult, ResultType resultType, int resultObjectTypeID, int resultObjClassID, int propertyDefID, Vault vault)
        {
            if (httpResult == null)
                return null;

            // The parse target comes from the property definition's data type; resultType only
            // decides the shape of lookup values.
            var propertyDef = vault.PropertyDefOperations.GetPropertyDef(propertyDefID);
            var resultValue = TryMatchResultToType(resultType, propertyDef, httpResult);

            // Text that cannot be parsed for the data type returns null, not a default value.
            if (resultValue == null)
                return null;

            return Integrations.Common.Integrations.CreateTypedValue(vault, propertyDef, resultValue, resultType, resultObjectTypeID, resultObjClassID);
        }

        private static object TryMatchResultToType(ResultType resultType, PropertyDef propertyDef, string httpResult)
        {
            object resultValue = null;

            switch (propertyDef.DataType)
            {
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    resultValue = httpResult;
                    break;
                case MFDataType.MFDatatypeInteger:
                    // Text such as "12.5" or "3000000000" fails int parsing and yields null; the
                    // second would parse for an Integer64 property.
                    if (int.TryParse(httpResult, out int intValue))
                        resultValue = intValue;
                    break;
                case MFDataType.MFDatatypeInteger64:
                    if (long.TryParse(httpResult, out long longValue))
                        resultValue = longValue;
                    break;
                case MFDataType.MFDatatypeFloating:
                    // Parsing uses the invariant culture, so a decimal such as "1.5" is read the
                    // same on every server.
                    if (double.TryParse(httpResult, NumberStyles.Float, CultureInfo.InvariantCulture, out double floatValue))
                        resultValue = floatValue;
                    break;
                case MFDataType.MFDatatypeDate:
                case MFDataType.MFDatatypeTimestamp:
                    // Dates also use the invariant culture, so "03/04/2024" is read as March on
                    // every server.
                    if (DateTime.TryParse(httpResult, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateValue))
                        resultValue = dateValue;
                    break;
                case MFDataType.MFDatatypeBoolean:
                    // Only "true" or "false", in any letter case and with surrounding spaces
                    // allowed, parse; "1" or "yes" gives null.
                    if (bool.TryParse(httpResult, out bool boolValue))
                        resultValue = boolValue;
                    break;
                case MFDataType.MFDatatypeLookup:
                case MFDataType.MFDatatypeMultiSelectLookup:
                    // Lookup results are wrapped in one-element lists; a result type other than
                    // these four leaves the value null.
                    switch (resultType)
                    {
                        case ResultType.ObjectName:
                        case ResultType.ValueListItemName: 
                            resultValue = new List<string> { httpResult };                            
                            break;
                        case ResultType.ObjectID:
                        case ResultType.ValueListItemID:
                            // Non-numeric text gives an empty list, not null, so CreateTypedValue
                            // is still called with no IDs.
                            resultValue = int.TryParse(httpResult, out int lookupId) ? new List<int>() { lookupId } : new List<int>();                                                  
                            break;
                    }
                    break;
                case MFDataType.MFDatatypeUninitialized:
                case MFDataType.MFDatatypeBinary:
                case MFDataType.MFDatatypeTime:
                case MFDataType.MFDatatypeFILETIME:
                case MFDataType.MFDatatypeACL:
                    resultValue = httpResult; //Passes thru and will presumably fail without exception down the line.
                    break;
            }

            return resultValue;
        }

        /// <summary>
        /// Performs the REST get request against the passed in url with the passed in headers.
        /// Returns the value from the response.
        /// </summary>
        private static string Get(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers)
        {
            SetHeaders(client, headers);

            // GetStringAsync throws when the reply has a non-success status, unlike the other
            // verbs here, which read the body whatever the status.
            var task = client.GetStringAsync(url);

            if (task == null)
                return null;

            // Blocks the calling thread until the reply body has been read.
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Performs the REST post request against the passed in url with the passed in headers + content.
        /// Returns the value from the response.
        /// </summary>
        private static string Post(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers, HttpSettings settings, ObjVerEx obj)
        {
            SetHeaders(client, headers);

            HttpResponseMessage response = null;
            var bodyType = settings.BodyType;

            switch (bodyType)
            {
                case BodyType.None: 
                    // An empty string body is still sent, so the request carries a content part
                    // with no data.
                    response = client.PostAsync(url, new StringContent(string.Empty)).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
                case BodyType.FormUrlEncoded:
                    // The configured form pairs are expanded against the object and sent
                    // URL-encoded as the request body.
                    response = client.PostAsync(url, new FormUrlEncodedContent(settings.FormUrlEncoded?.Select(p => p.ToKeyValuePair(obj)))).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
                case BodyType.Raw:
                    // StringContent without an encoding or media type sends the expanded text as
                    // UTF-8 text/plain.
                    response = client.PostAsync(url, new StringContent(obj.ExpandPlaceholderText(settings.RawBody))).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
                case BodyType.Json:
                    // The expanded JSON template is sent as-is with an application/json content
                    // type.
                    response =  client.PostAsync(url, new StringContent(obj.ExpandPlaceholderText(settings.JsonBody), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
            }

            // The body is returned even for error statuses, so the caller may receive an error
            // page or message as the result.
            var stringResultTask = response.Content.ReadAsStringAsync();

            if (stringResultTask == null)
                return null;

            return stringResultTask.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Performs the REST put request against the passed in url with the passed in headers + content.
        /// Returns the value from the response.
        /// </summary>
        private static string Put(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers, HttpSettings settings, ObjVerEx obj)
        {
            SetHeaders(client, headers);

            HttpResponseMessage response = null;
            var bodyType = settings.BodyType;

            switch (bodyType)
            {
                case BodyType.None:
                    response = client.PutAsync(url, new StringContent(string.Empty)).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
                case BodyType.FormUrlEncoded:
                    response = client.PutAsync(url, new FormUrlEncodedContent(settings.FormUrlEncoded?.Select(p => p.ToKeyValuePair(obj)))).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
                case BodyType.Raw:
                    // Here the raw body expansion passes true as the second argument to
                    // ExpandPlaceholderText.
                    response = client.PutAsync(url, new StringContent(obj.ExpandPlaceholderText(settings.RawBody, true))).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
                case BodyType.Json:
                    response = client.PutAsync(url, new StringContent(obj.ExpandPlaceholderText(settings.JsonBody), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                    break;
            }

            // As with POST, the body is read without checking the status code.
            var stringResultTask = response.Content.ReadAsStringAsync();

            if (stringResultTask == null)
                return null;

            return stringResultTask.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Performs the REST delete request against the passed in url with the passed in headers.
        /// Returns the value from the response.
        /// </summary>
        private static string Delete(HttpClient client, string url, IEnumerable<KeyValuePair<string, string>> headers)
        {
            SetHeaders(client, headers);

            var task = client.DeleteAsync(url);
            HttpResponseMessage response = null;

            if (task != null)
                response = task.ConfigureAwait(false).GetAwaiter().GetResult();

            // The reply body is read whatever the status code, as with POST and PUT.
            var stringResultTask = response.Content.ReadAsStringAsync();

            if (stringResultTask == null)
                return null;

            return stringResultTask.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sets the http client default headers.
        /// </summary>
        private static void SetHeaders(HttpClient client, IEnumerable<KeyValuePair<string, string>> headers)
        {
            // Clearing first keeps headers from an earlier call on the same client from carrying
            // over into this request.
            client.DefaultRequestHeaders.Clear();

            headers = headers ?? new KeyValuePair<string, string>[0];

            foreach (var header in headers)
            {
                // TryAddWithoutValidation lets custom or unusual headers through; a rejected
                // header is only logged and the request is still sent without it.
                if (client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value))
                    Log.Verbose("Added http request header {HttpHeaderKey}.", header.Key);
                else
                    Log.Verbose("Could not add http request header {HttpHeaderKey}.", header.Key);
            }
        }
    }
}
