/*
 * Sets how a generated access token is attached to outgoing requests: the header name, which
 * defaults to Authorization, and the text put before the token, which defaults to Bearer.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http.OAuth
{
    /// <summary>
    /// Configuration of OAuth token generation.
    /// </summary>
    [DataContract]
    public class GeneratedOAuthTokenSettings
    {
        [DataMember(Order = 1, Name = "AccessTokenHeader")]
        [JsonConfEditor(Label = "Header name", IsRequired = false, DefaultValue = "Authorization", HelpText = "HTTP header in which token will be sent in order to authenticate requests.")]
        public string AccessTokenHeader { get; set; } = "Authorization";

        [DataMember(Order = 2, Name = "AccessTokenPrefix")]
        [JsonConfEditor(Label ="Token prefix", IsRequired = false, HelpText = "Value to prefix token with.", DefaultValue = "Bearer")]
        public string AccessTokenPrefix { get; set; } = "Bearer";
    }
}
