/*
 * Holds the header name and value used to authenticate a service request with an API key,
 * serialized as a data contract and edited through the configuration editor.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// Class that defines API Key service request authentication credentials.
    /// </summary>
    [DataContract]
    public class ApiKeyServiceCredentials
    {
        #region Standard properties

        /// <summary>
        /// Both the initializer and the editor default give Authorization; HeaderValue below has
        /// neither, so it stays null until configured.
        /// </summary>
        [DataMember(Order = 1, Name = "HeaderName")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "Authorization", Label = "Authorization header name")]
        public string HeaderName { get; set; } = "Authorization";

        [DataMember(Order = 2, Name = "HeaderValue")]
        [JsonConfEditor(IsRequired = false, Label = "Authorization header value")]
        public string HeaderValue { get; set; }

        #endregion
    }
}
