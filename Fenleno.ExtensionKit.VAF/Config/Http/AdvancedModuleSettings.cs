/*
 * Adds two on/off flags for logging HTTP requests and responses to the common advanced module
 * settings. The flags are exposed to the VAF configuration editor and serialized through data
 * contract attributes.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
    /// <summary>
    /// Reuses the base class's simple name in another namespace, which is why the class line names
    /// the base with its full namespace.
    /// </summary>
    [DataContract]
    public class AdvancedModuleSettings : Fenleno.ExtensionKit.VAF.Config.Common.AdvancedModuleSettings
    {
        private bool _logRequests;
        private bool _logResponses;

        /// <summary>
        /// Both flags are optional and default to false, so omitting them leaves that logging off.
        /// </summary>
        [DataMember(Order = 10, Name = "LogRequests")]
        [JsonConfEditor(
            Label = "Log requests",
            IsRequired = false,
            HelpText = "Control whether HTTP requests are logged.")]
        public bool LogRequests
        {
            get
            {
                return _logRequests;
            }

            set
            {
                _logRequests = value;
            }
        }

        [DataMember(Order = 11, Name = "LogResponses")]
        [JsonConfEditor(
            Label = "Log responses",
            IsRequired = false,
            HelpText = "Control whether HTTP responses are logged.")]
        public bool LogResponses
        {
            get
            {
                return _logResponses;
            }

            set
            {
                _logResponses = value;
            }
        }
    }
}
