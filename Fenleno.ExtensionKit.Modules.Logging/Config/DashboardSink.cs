/*
 * Configures the dashboard log sink and finds the dashboard address it should use. GetUrl probes
 * the default address once through GetRedirectUrl and takes the redirect target if there is one.
 * It then caches the result in named value storage under a fixed namespace, writing only when the
 * value has changed. GetRedirectUrl never follows redirects and falls back to its input on any
 * failure, so a caller always gets some address.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using MFilesAPI;
using MFiles.VAF.Configuration;
using Serilog;
using Fenleno.ExtensionKit.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    /// <inheritdoc />
    [DataContract]
    public class DashboardSink : Sink
    {
        #region Dashboard

        private const string NonpersistentNamespace = "Fenleno.ExtensionKit.VAF.Logging";
        private const string ConfigUrlKey = "DashboardUrl";
        private const string DefaultUrl = @"https://go.dashboard.example/seq";

        #endregion

        /// <summary>
        /// Backing field for Enabled; it is false until the serialized configuration sets it.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Specifies whether logging data should be sent to the dashboard.
        /// </summary>
        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = false, Label = "Enabled", HelpText = "Specifies whether application logs are sent to dashboard.")]
        public override bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }
        
        /// <summary>
        /// Gets url to dashboard.
        /// </summary>
        public string GetUrl(Vault vault)
        {
            // A 3xx reply without a Location header yields null, which falls back to DefaultUrl
            // here; no redirect or a failed request also ends at DefaultUrl.
            var url = GetRedirectUrl(DefaultUrl) ?? DefaultUrl;
            NamedValueStorageOperations.TryGetValueFromNVS(vault, ConfigUrlKey, out var previousUrl, NonpersistentNamespace) ;

            // Matching the stored value skips the storage write, so storage is written only when
            // the resolved address changes, such as after the redirect target moves.
            if (url == previousUrl)
            {
                return previousUrl;
            }

            // The write's result is not checked; the resolved URL is returned whether or not it
            // was stored.
            NamedValueStorageOperations.TrySetValueToNVS(vault, ConfigUrlKey, url, NonpersistentNamespace);
            Log.Verbose("Set dashboard url {Url} in Named Value Storage.", url);
            
            return url;
        }

        /// <summary>
        /// Gets redirect url. 
        /// </summary>
        public static string GetRedirectUrl(string url)
        {
            // Null, empty or whitespace input is returned as is, without any network request.
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            try
            {
                var request = (HttpWebRequest) WebRequest.Create(url);
                request.AllowAutoRedirect = false; // find out if this site is up and don't follow a redirect
                // Timeout is in milliseconds: 10000 ms is 10 seconds.
                request.Timeout = 10000;
                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    var redirectsTo = (int)response.StatusCode;
                    // For example, a 302 reply returns its Location value, while a 200 reply drops
                    // through and returns the input URL.
                    if (redirectsTo >= 300 && redirectsTo <= 399) // redirect statuses
                    {
                        return response.Headers?["Location"];
                    }
                }

                return url;
            }
            catch (Exception ex)
            {
                // HttpWebRequest reports 4xx and 5xx replies, timeouts and name lookup failures as
                // exceptions, so all of them end here and yield the original URL.
                Log.Verbose(ex, "Unable to get redirect from url {Url}.", url);
                return url;
            }
        }
    }
}
