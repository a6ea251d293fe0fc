using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Contains values used to specify customized credentials to connect to the HTTP service
    /// </summary>
    public class Credentials
    {
        private readonly BasicCredentials _basic;

        private readonly ApiKeyCredentials _apiKey;

        private readonly OAuth2Credentials _oAuth;

        public BasicCredentials Basic
        {
            get
            {
                return _basic;
            }
        }

        public ApiKeyCredentials ApiKey
        {
            get
            {
                return _apiKey;
            }
        }

        public OAuth2Credentials OAuth
        {
            get
            {
                return _oAuth;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credentials"/> class.
        /// </summary>
        public Credentials(BasicCredentials basic, ApiKeyCredentials apiKey, OAuth2Credentials oAuth)
        {
            // References are stored as given and exposed read-only, so the grouping cannot be
            // swapped after construction.
            _basic = basic;
            _apiKey = apiKey;
            _oAuth = oAuth;
        }
    }
}
