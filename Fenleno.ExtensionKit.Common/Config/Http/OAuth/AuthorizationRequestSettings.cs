/*
 * Holds the settings for an OAuth token request, shown in the M-Files VAF configuration editor
 * through the JsonConfEditor attributes and stored under the DataMember names. Username and
 * Password stay hidden in the editor unless GrantType is Password. Both secrets are marked as
 * passwords through the Security attribute. GrantTypeString turns the selected grant type into its
 * lowercase wire text.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http.OAuth
{
    /// <summary>
    /// OAuth request settings.
    /// </summary>
    [DataContract]
    public class AuthorizationRequestSettings
    {
        /// <summary>
        /// Nullable, so an unset grant type is kept as null rather than as the first enum value;
        /// GrantTypeString then yields null.
        /// </summary>
        [DataMember(Order = 1, Name = "GrantType")]
        [JsonConfEditor(IsRequired = false, Label = "Grant type", HelpText = "Required. OAuth grant type to use. This value wil be sent as grant_type body parameter in authorization request.")]
        public GrantType? GrantType { get; set; }

        [DataMember(Order = 1, Name = "AuthorizationUrl")]
        [JsonConfEditor(IsRequired = true, Label = "Authorization url", HelpText = "Endpoint that will be invoked in order to acquire access token.")]
        public string AuthorizationUrl { get; set; }


        [DataMember(Order = 2, Name = "ClientId")]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Client id")]
        public string ClientId { get; set; } = "";


        [DataMember(Order = 3, Name = "ClientSecret")]
        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false, Label = "Client secret", DefaultValue = "")]
        public string ClientSecret { get; set; } = "";

        /// <summary>
        /// The ShowWhen expression looks at the sibling entries of this object and shows the field
        /// only when the entry keyed GrantType has the value Password.
        /// </summary>
        [DataMember(Order = 11, Name = "Username")]
        [JsonConfEditor(IsRequired = false, Label = "Username", DefaultValue = "", Hidden = true, ShowWhen = ".parent._children{ .key == 'GrantType' && .value == 'Password' }")]
        public string Username { get; set; } = "";

        [DataMember(Order = 12, Name = "Password")]
        [Security(IsPassword = true)]
        [JsonConfEditor(IsRequired = false, Label = "Password", DefaultValue = "", Hidden = true, ShowWhen = ".parent._children{ .key == 'GrantType' && .value == 'Password' }")]
        public string Password { get; set; } = "";

        [DataMember(Order = 13, Name = "Scope")]
        [JsonConfEditor(IsRequired = false, Label = "Scope", DefaultValue = "", HelpText = "Optional scope of the access request.")]
        public string Scope { get; set; } = "";

        [DataMember(Order = 14, Name = "CredentialsLocation")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CredentialsLocation.BasicAuthHeader, Label = "Credentials location", HelpText = "Whether to send credentials used to acquire access token as Basic Auth in HTTP header or as plain text value in request body.")]
        public CredentialsLocation CredentialsLocation { get; set; } = CredentialsLocation.BasicAuthHeader;

        /// <summary>
        /// Maps Password to "password" and ClientCredentials to "client_credentials". A null
        /// GrantType, or any other enum value, falls through the switch and returns null, so
        /// callers must handle a null result.
        /// </summary>
        public string GrantTypeString()
        {
            switch (this.GrantType)
            {
                case OAuth.GrantType.Password:
                    return "password";
                case OAuth.GrantType.ClientCredentials:
                    return "client_credentials";
            }

            return null;
        }
    }
}
