/*
 * Configures whether logs go to an external dashboard and works out the dashboard address. GetUrl
 * follows one redirect hop from a fixed default address through GetRedirectUrl. When no target is
 * found it falls back to the default, then mirrors the result into the vault's Named Value Storage
 * whenever the stored value differs.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using MFilesAPI;
using MFiles.VAF.Configuration;
using Serilog;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
    [DataContract]
    public class DashboardSink : Sink
    {
        /// <summary>
        /// Namespace and key under which the resolved URL is stored as a configuration value.
        /// </summary>
        const string DASHBOARD_URL_NVS = "Fenleno.ExtensionKit.VAF.Logging";
        const string DASHBOARD_URL_NVS_VALUE = "DashboardUrl";

        // Dashboard URL redirects to Seq URL.
        const string DEFAULT_DASHBOARD_URL = "https://go.dashboard.example/seq";

        /// <summary>
        /// Off by default, so nothing is sent until it is enabled in configuration.
        /// </summary>
        bool enabled = false;

        [DataMember(Order = 0, Name = nameof(Enabled))]
        [JsonConfEditor(DefaultValue = false, Label = "Enabled", HelpText = "Specifies whether application logs are sent to dashboard.")]
        public override bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        public String GetUrl(Vault vault)
        {
            string url = GetRedirectUrl(DEFAULT_DASHBOARD_URL);
            if (url is null)
                url = DEFAULT_DASHBOARD_URL;

            // The Try results are not checked; the stored value only decides whether a write
            // happens, and the resolved URL is returned either way.
            NamedValueStorageOperations.TryGetValueFromNVS(vault, DASHBOARD_URL_NVS_VALUE, out string nvsValue, DASHBOARD_URL_NVS, MFNamedValueType.MFConfigurationValue);

            if (url != nvsValue)
            {
                NamedValueStorageOperations.TrySetValueToNVS(vault, DASHBOARD_URL_NVS_VALUE, url, DASHBOARD_URL_NVS, MFNamedValueType.MFConfigurationValue);
                Log.Verbose("Set dashboard url {Url} in Named Value Storage.", url);
            }

            return url;
        }

        public static string GetRedirectUrl(string url)
        {
            if (String.IsNullOrWhiteSpace(url))
                return url;

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // Redirects are not followed, so the 3xx response itself can be read for its
                // Location header; the request gives up after 10000 ms, that is 10 seconds.
                httpWebRequest.AllowAutoRedirect = false;
                httpWebRequest.Timeout = 10000;

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    int statusCode = (int)httpWebResponse.StatusCode;

                    // A 302 yields its Location value, which is null if the header is absent, and
                    // GetUrl then uses the default; a 200 returns the input unchanged.
                    return statusCode  >= 300 && statusCode <= 399 ? httpWebResponse.Headers?["Location"] : url;
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(ex, "Unable to get redirect from url {Url}.", url);
                return url;
            }
        }
    }
}
