/*
 * Groups the three parts of an OAuth2 client setup into one configuration object: the token
 * request, the response field names and the way the token is attached to requests. Each part is
 * created by its initializer, so a new instance has default parts instead of nulls. The serialized
 * names GrantRequest, GrantResponse and GeneratedToken differ from the property names.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http.OAuth
{
    [DataContract]
    public class OAuth2ServiceCredentials
    {
        [DataMember(Order = 1, Name = "GrantRequest")]
        [JsonConfEditor(IsRequired = false, Label ="Authorization request settings", HelpText = "OAuth authorization request settings. Typically this is request to /token endpoint.")]
        public AuthorizationRequestSettings AuthorizationRequest { get; set; } = new AuthorizationRequestSettings();

       

        [DataMember(Order = 3, Name = "GrantResponse")]
        [JsonConfEditor(IsRequired = false, Label = "Authorization response settings", HelpText = "Configurable OAuth authorization response field names.")]
        public AuthorizationResponseSettings AuthorizationResponse { get; set; } = new AuthorizationResponseSettings();

        [DataMember(Order = 5, Name = "GeneratedToken")]
        [JsonConfEditor(IsRequired = false, Label = "Generated token settings", HelpText = "The generated oauth token will be automatically added to Authorization header with Bearer scheme, unless otherwise configured.")]
        public GeneratedOAuthTokenSettings GeneratedOAuthToken { get; set; } = new GeneratedOAuthTokenSettings();
    }
}
