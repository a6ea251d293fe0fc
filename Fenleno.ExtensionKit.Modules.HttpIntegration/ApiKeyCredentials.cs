using System;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Contains values used to specify API key credentials to connect to the HTTP service
    /// </summary>
    /// <remarks>
    /// This class can automatically be generated from
    /// <see cref="Fenleno.ExtensionKit.Common.Config.Http.ApiKeyServiceCredentials"/>
    /// using the <see cref="ApiKeyServiceCredentialsExtensions.Convert"/> method.
    /// </remarks>
    public class ApiKeyCredentials
    {
        public string HeaderName { get; set; }

        public string HeaderValue { get; set; }

        /// <summary>
        /// Values are stored as given, without checks. The setters stay public, so they can change
        /// after the instance is created.
        /// </summary>
        public ApiKeyCredentials(string headerName, string headerValue)
        {
            HeaderName = headerName;
            HeaderValue = headerValue;
        }
    }
}
