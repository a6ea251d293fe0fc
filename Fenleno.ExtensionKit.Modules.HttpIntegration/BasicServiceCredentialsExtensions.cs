/*
 * Builds a Basic authorization header from configured credentials by Base64-encoding the UTF-8
 * bytes of "username:password", or returns null when no username is set.
 */
using System;
using System.Linq;
using System.Text;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// Contains extension methods for the <see cref="BasicServiceCredentials"/> class.
    /// </summary>
    public static class BasicServiceCredentialsExtensions
    {
        /// <summary>
        /// Converts basic service credentials into <see cref="BasicCredentials"/>
        /// </summary>
        public static BasicCredentials Convert
            (this BasicServiceCredentials serviceCredentials)
        {
            // Only a blank username gives null; a null or empty password still produces a header,
            // since Concat treats null as empty.
            if (!(serviceCredentials == null || 
                string.IsNullOrWhiteSpace(serviceCredentials.ServiceUsername)))
            {
                // Example: "ann" and "pw" join to "ann:pw", which encodes to "YW5uOnB3".
                var encodedValue = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(
                    string.Concat(serviceCredentials.ServiceUsername, ":", serviceCredentials.ServicePassword)));

                // The default arguments make the header "Authorization: Basic YW5uOnB3".
                return new BasicCredentials(encodedValue);
            }

            return null;
        }
    }
}
