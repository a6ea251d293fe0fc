/*
 * Extends the shared advanced module settings with three HTTP options that the configuration
 * editor shows and the data contract serializer reads and writes. Request and response logging
 * both start off, and the trusted host list starts as an empty list when the object is
 * constructed.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    [DataContract]
    public class AdvancedModuleSettings : Common.Config.Common.AdvancedModuleSettings
    {
        /// <summary>
        /// The DataMember Name values are the stored keys, so a property can be renamed freely, but
        /// changing a Name leaves existing saved settings unread.
        /// </summary>
        [DataMember(Order = 10, Name = "LogRequests")]
        [JsonConfEditor(Label = "Log requests", IsRequired = false, HelpText = "Control whether HTTP requests are logged.")]
        public bool LogRequests
        {
            get => logRequests;
            set => logRequests = value;
        }

        [DataMember(Order = 11, Name = "LogResponses")]
        [JsonConfEditor(Label = "Log responses", IsRequired = false, HelpText = "Control whether HTTP responses are logged.")]
        public bool LogResponses
        {
            get => logResponses;
            set => logResponses = value;
        }

        [DataMember(Order = 12, Name = "TrustedHosts")]
        [JsonConfEditor(IsRequired = false, Label = "Trusted hosts", ChildName = "Host", HelpText = "Trusted hosts.")]
        public List<string> TrustedHosts
        {
            get => trustedHosts;
            set => trustedHosts = value;
        }

        private bool logRequests = false;

        private bool logResponses = false;

        /// <summary>
        /// The empty list initializer lets constructed instances be enumerated without a null
        /// check.
        /// </summary>
        private List<string> trustedHosts = new List<string>();
    }
}
