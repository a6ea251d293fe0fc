using System;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Contains values used to specify basic credentials to connect to the HTTP service
    /// </summary>
    /// <remarks>
    /// This class can automatically be generated from
    /// <see cref="Fenleno.ExtensionKit.Common.Config.Http.BasicServiceCredentials"/>
    /// using the <see cref="BasicServiceCredentialsExtensions.Convert"/> method.
    /// </remarks>
    public class BasicCredentials
    {
        private readonly string _headerName;
        private readonly string _headerValue;

        public string HeaderName
        {
            get
            {
                return _headerName;
            }
        }

        public string HeaderValue
        {
            get
            {
                return _headerValue;
            }
        }

        /// <summary>
        /// Takes the already-encoded value, not the raw username and password. Both fields are
        /// fixed once the instance is built.
        /// </summary>
        public BasicCredentials(string encodedValue,
            string headerValuePrefix = "Basic", string headerName = "Authorization")
        {
            _headerName = headerName;
            // The prefix and encoded value are joined by one space, so the defaults give "Basic
            // dXNlcjpwYXNz" under the "Authorization" header.
            _headerValue = string.Concat(headerValuePrefix, " ", encodedValue);
        }
    }
}
