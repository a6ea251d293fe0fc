using System;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Contains extension methods for the <see cref="ApiKeyServiceCredentials"/> class.
    /// </summary>
    public static class ApiKeyServiceCredentialsExtensions
    {
        /// <summary>
        /// Converts API key service credentials into <see cref="ApiKeyCredentials"/>
        /// </summary>
        public static ApiKeyCredentials Convert
            (this ApiKeyServiceCredentials serviceCredentials)
        {
            // Returns null when the source is null or its header value is null, empty or
            // whitespace, so callers get either a usable key or nothing. The header name is not
            // checked.
            if (!(serviceCredentials == null || 
                string.IsNullOrWhiteSpace(serviceCredentials.HeaderValue)))
            {
                return new ApiKeyCredentials(
                    serviceCredentials.HeaderName,
                    serviceCredentials.HeaderValue);
            }

            return null;
        }
    }
}
