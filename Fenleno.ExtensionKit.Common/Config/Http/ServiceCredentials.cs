/*
 * Holds the serialized credential settings for an HTTP service: one sub-object per authentication
 * scheme, plus an AuthType that chooses among them. Each Config property is saved and shown in the
 * configuration editor, and the editor displays it only while AuthType matches. The matching
 * unserialized accessor returns that same object only for the right AuthType and null otherwise,
 * so callers can tell which credential set applies by checking for non-null.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http.OAuth;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
	[DataContract]
	public class ServiceCredentials
	{		
		/// <summary>
		/// Basic is the default, so an instance with no stored AuthType exposes
		/// BasicServiceCredentials and null for the other sets.
		/// </summary>
		private AuthenticationType _authType = AuthenticationType.Basic;
		
		[DataMember(Order = 0, Name = "AuthType")]
		[JsonConfEditor(IsRequired = false, Label = "Authentication type", DefaultValue = AuthenticationType.Basic)]
		public AuthenticationType AuthType { get => _authType; set => _authType = value; }

		/// <summary>
		/// Created up front, like the Basic set, so the network accessor returns an object for a
		/// network scheme unless a setter or deserialization puts null here.
		/// </summary>
		private NetworkServiceCredentials _networkServiceCredentialsConfig = new NetworkServiceCredentials();
		[DataMember(Order = 2, Name = "NetworkServiceCredentials")]
		[JsonConfEditor(IsRequired = false, Label = "Service credentials", HelpText = "Optional service credentials.",
		Hidden = true, ShowWhen = ".parent._children{ .key == 'AuthType' && (.value == 'Digest' || .value == 'NTLM' || .value == 'Kerberos' || .value == 'Negotiate') }")]
		public NetworkServiceCredentials NetworkServiceCredentialsConfig { get => _networkServiceCredentialsConfig; set => _networkServiceCredentialsConfig = value; }


		/// <summary>
		/// Not serialized; it is gated by IsNetworkAuth, so one credential set serves all four
		/// network schemes.
		/// </summary>
		[IgnoreDataMember]
		public NetworkServiceCredentials NetworkServiceCredentials
		{
			get
			{
				return IsNetworkAuth() ? NetworkServiceCredentialsConfig : null;
			}
		}
		private BasicServiceCredentials _basicServiceCredentialsConfig = new BasicServiceCredentials();
		[DataMember(Order = 2, Name = "BasicServiceCredentials")]
		[JsonConfEditor(IsRequired = false, Label = "Service credentials", HelpText = "Optional service credentials.",
		Hidden = true, ShowWhen = ".parent._children{ .key == 'AuthType' && .value == 'Basic' }")]
		public BasicServiceCredentials BasicServiceCredentialsConfig { get => _basicServiceCredentialsConfig; set => _basicServiceCredentialsConfig = value; }


		[IgnoreDataMember]
		public BasicServiceCredentials BasicServiceCredentials
		{
			get
			{
				return AuthType == AuthenticationType.Basic ? BasicServiceCredentialsConfig : null;
			}
		}

		/// <summary>
		/// Starts null, unlike the Basic and network sets, so ApiKeyServiceCredentials can be null
		/// even when AuthType is ApiKey if nothing was configured.
		/// </summary>
		private ApiKeyServiceCredentials _apiKeyServiceCredentialsConfig;
		[DataMember(Order = 2, Name = "ApiKeyServiceCredentials")]
		[JsonConfEditor(IsRequired = false, Label = "Service credentials", HelpText = "Optional service credentials.",
		Hidden = true, ShowWhen = ".parent._children{ .key == 'AuthType' && .value == 'ApiKey' }")]
		public ApiKeyServiceCredentials ApiKeyServiceCredentialsConfig { get => _apiKeyServiceCredentialsConfig; set => _apiKeyServiceCredentialsConfig = value; }


		[IgnoreDataMember]
		public ApiKeyServiceCredentials ApiKeyServiceCredentials
		{
			get
			{
				return AuthType == AuthenticationType.ApiKey ? ApiKeyServiceCredentialsConfig : null;
			}
		}

		/// <summary>
		/// Also starts null, so OAuth2ServiceCredentials can be null while AuthType is OAuth2.
		/// </summary>
		private OAuth2ServiceCredentials _oauth2ServiceCredentialsConfig;
		[DataMember(Order = 2, Name = "Oauth2ServiceCredentials")]
		[JsonConfEditor(IsRequired = false, Label = "Service credentials", HelpText = "Optional service credentials.",
		Hidden = true, ShowWhen = ".parent._children{ .key == 'AuthType' && .value == 'OAuth2' }")]
		public OAuth2ServiceCredentials OAuth2ServiceCredentialsConfig { get => _oauth2ServiceCredentialsConfig; set => _oauth2ServiceCredentialsConfig = value; }


		[IgnoreDataMember]
		public OAuth2ServiceCredentials OAuth2ServiceCredentials
		{
			get
			{
				return AuthType == AuthenticationType.OAuth2 ? OAuth2ServiceCredentialsConfig : null;
			}
		}

		/// <summary>
		/// True for Digest, NTLM, Kerberos and Negotiate, the same four values the network set's
		/// ShowWhen lists; Basic, ApiKey and OAuth2 give false.
		/// </summary>
		public bool IsNetworkAuth()
		{
			return AuthType == AuthenticationType.Digest || AuthType == AuthenticationType.NTLM ||
				AuthType == AuthenticationType.Kerberos || AuthType == AuthenticationType.Negotiate;
		}
	}

}
