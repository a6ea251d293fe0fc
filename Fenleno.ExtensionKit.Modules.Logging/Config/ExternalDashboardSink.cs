/*
 * Configures the external dashboard destination and works out its URL. GetUrl follows at most one
 * redirect from the built-in address and falls back to that address when no redirect is found. It
 * writes the result as an encrypted value to the vault's Named Value Storage unless the stored
 * value already matches, so repeated calls with an unchanged URL do no write. A failed write is
 * reported to the Windows event log, and the URL is still returned.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Serilog;
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.Modules.Logging.Config
{
    [DataContract]
    public class ExternalDashboardSink : Sink
    {
        private const string NVSNamespace = @"Fenleno.ExtensionKit.VAF.Logging";

        private const string NVSKeyName = @"DashboardUrl";
        private const string DefaultUrl = @"https://go.dashboard.example/seq";
        private bool _enabled = false;

        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(
            DefaultValue = false,
            Label = "Enabled",
            HelpText = "Specifies whether application logs are sent to external dashboard."
        )]
        public override bool Enabled { get => _enabled; set => _enabled = value; }

        public string GetUrl( MFilesAPI.Vault vault)
        {
            // A 3xx reply without a Location header yields null, and the ?? then falls back to the
            // default address.
            var url = GetRedirectUrl( DefaultUrl ) ?? DefaultUrl;

            // The read's success flag is ignored; only the value it produces is compared below.
            NamedValueStorageOperations.TryGetValueFromNVS( vault, NVSKeyName, out string valueFromNVS, NVSNamespace, MFilesAPI.MFNamedValueType.MFEncryptedValue );

            if ( url == valueFromNVS )
                return url;

            var namedValueType = MFilesAPI.MFNamedValueType.MFEncryptedValue;

            if ( !NamedValueStorageOperations.TrySetValueToNVS( vault, NVSKeyName, url, NVSNamespace, namedValueType ) )
                SysUtils.ReportToEventLog(
                    ApplicationDefinition.Name,
                    $"Could not save SEQ url {url} as {namedValueType} key {NVSKeyName} in Named Value Storage namespace {NVSNamespace}.",
                    EventLogEntryType.Warning );

            return url;
        }

        /// <summary>
        /// Sends one request with redirects turned off and a 10-second timeout. A status from 300
        /// to 399 returns its Location header; for example, a 302 with Location X returns X. Any
        /// other reply returns the input unchanged, and an exception, such as a failed connection,
        /// is logged as a warning and also returns the input.
        /// </summary>
        private static string GetRedirectUrl(string url)
        {
            if ( string.IsNullOrWhiteSpace( url ) )
                return url;

            try
            {
                var httpWebRequest = ( HttpWebRequest ) WebRequest.Create( url );
                httpWebRequest.AllowAutoRedirect = false;
                httpWebRequest.Timeout = 10000;
                using ( HttpWebResponse response = ( HttpWebResponse ) httpWebRequest.GetResponse() )
                    if ( response.StatusCode >= HttpStatusCode.MultipleChoices && response.StatusCode <= ( HttpStatusCode ) 399 )
                        return response.Headers?["Location"];
                return url;
            }
            catch ( Exception ex )
            {
                Log.Warning( ex, "Unable to get redirect from url {Url}.", url );
                return url;
            }
        }
    }
}
