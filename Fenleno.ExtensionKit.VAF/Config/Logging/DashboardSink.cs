/*
 * A sink that, when enabled, resolves a dashboard address by reading one redirect hop of a fixed
 * URL and keeps the result in the vault's Named Value Storage. GetUrl calls GetRedirectUrl and
 * falls back to the fixed URL if that returns null. It then reads the stored value and writes to
 * storage only when the value differs. GetRedirectUrl turns off automatic redirects so that the
 * Location header of a 3xx response can be read.
 */
using System;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Net;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;
using MFilesVault = MFilesAPI.Vault;

namespace Fenleno.ExtensionKit.VAF.Config.Logging
{
    [DataContract]
    public class DashboardSink : Sink
    {
        private const string NVSSpaceName = "Fenleno.ExtensionKit.VAF.Logging";
        private const string NVSValueName = "DashboardUrl";
        private const string Url = "https://logs.example/seq";
        /// <summary>
        /// The same storage type is passed to both the read and the write, so both calls address
        /// the same stored value.
        /// </summary>
        private const MFNamedValueType NVSValueType = (MFNamedValueType)7;
        /// <summary>
        /// Backing field for Enabled. It starts false, which matches the editor default.
        /// </summary>
        private bool _enabled;

        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = false, Label = "Enabled", HelpText = "Specifies whether application logs are sent to dashboard.")]
        public override bool Enabled { get => _enabled; set => _enabled = value; }

        public string GetUrl(MFilesVault vault)
        {
            // GetRedirectUrl returns null when a 3xx response has no Location header, and the
            // coalesce then falls back to the fixed URL.
            var result = GetRedirectUrl(Url) ?? Url;

            // Comparing against the stored value means storage is rewritten only when the resolved
            // address changes, not on every call.
            NamedValueStorageOperations.TryGetValueFromNVS(vault, NVSValueName, out string storedResult, NVSSpaceName, NVSValueType);
            if (result == storedResult)
                return result;

            // Stores the newly resolved address so that the next call with the same result returns
            // early.
            NamedValueStorageOperations.TrySetValueToNVS(vault, NVSValueName, result, NVSSpaceName, NVSValueType);
            Log.Verbose("Set dashboard url {Url} in Named Value Storage.", result);
            return result;
        }

        /// <summary>
        /// Gets web redirect url from url.
        /// </summary>
        /// <param name="url"> Url whose redirect is resolved.</param>
        /// <returns> Url which is equal to Location from response headers when response status code is from 300 to 399, otherwise returns url. Returns url if it is empty or the request fails. </returns>
        public static string GetRedirectUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return url;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // With automatic redirects on, the framework would follow the hop and return the
                // final response, whose status would not be 3xx, so Location could never be read.
                request.AllowAutoRedirect = false;
                // Caps the request at 10 seconds. A timeout raises a WebException, which the catch
                // below turns into returning the input URL.
                request.Timeout = 10000; // Timeout in milliseconds
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var statusCode = (int)response.StatusCode;
                    // For example, a 302 response returns its Location value, while a 200 falls
                    // through to return the input URL. Status codes of 400 and above make
                    // GetResponse throw a WebException, so they reach the catch instead.
                    if (statusCode >= 300 && statusCode <= 399)
                    {
                        // A Location that is absent yields null, and a relative Location is
                        // returned as it stands.
                        return response.Headers?["Location"];
                    }
                }

                return url;
            }
            catch (Exception ex)
            {
                // Errors are logged at verbose level and swallowed, so a failed lookup never stops
                // the caller.
                Log.Verbose(ex, "Unable to get redirect from url {Url}.", url);
                return url;
            }
        }
    }
}
