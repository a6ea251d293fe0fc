/*
 * Names the response fields that hold the access token, its expiry and an optional refresh token,
 * with the usual OAuth names as defaults. The refresh token field stays hidden in the editor until
 * UseRefreshTokens is set to true.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Http.OAuth
{
    /// <summary>
    /// OAuth token request settings.
    /// </summary>
    [DataContract]
    public class AuthorizationResponseSettings
    {
        /// <summary>
        /// The backing field starts as "access_token", so the getter returns that name until a
        /// configured value replaces it.
        /// </summary>
        private string accessTokenResponseField = "access_token";

        [DataMember(Order = 1, Name = "AccessTokenField")]
        [JsonConfEditor(IsRequired = false, Label = "Access token field", DefaultValue = "access_token")]
        public string AccessTokenResponseField
        {
            get { return accessTokenResponseField; }
            set { accessTokenResponseField = value; }
        }

       
        [DataMember(Order = 3, Name = "ExpiresField")]
        [JsonConfEditor(IsRequired = false, Label = "Expires field", DefaultValue = "expires_in")]
        public string ExpiresResponseField { get; set; } = "expires_in";

        /// <summary>
        /// Off by default, so the refresh token field is ignored and hidden unless this is enabled.
        /// </summary>
        [DataMember(Order = 4, Name = "UseRefreshTokens")]
        [JsonConfEditor(IsRequired = false, Label = "Has refresh tokens?", DefaultValue = false)]
        public bool UseRefreshTokens { get; set; } = false;

        [DataMember(Order = 4, Name = "RefreshTokenField")]
        [JsonConfEditor(IsRequired = false, Label = "Refresh token field", DefaultValue = "refresh_token", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'UseRefreshTokens' && .value == true } }")]
        public string RefreshTokenResponseField { get; set; } = "refresh_token";
    }
}
