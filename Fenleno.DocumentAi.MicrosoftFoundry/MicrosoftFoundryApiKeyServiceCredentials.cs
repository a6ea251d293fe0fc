using System.Collections.Generic;
using System.Linq;

namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    /// <summary>
    /// API-key-based service credentials for the Microsoft Foundry service.
    /// The API key and endpoint are configured globally; deployment names are supplied per-binding URI.
    /// </summary>
    public class MicrosoftFoundryApiKeyServiceCredentials : AiServiceCredentials
    {
        public sealed override string Endpoint { get; set; }
        public sealed override string ApiKey { get; set; }

        public IReadOnlyList<string> DeploymentNames { get; }

        public MicrosoftFoundryApiKeyServiceCredentials(
            string endpoint,
            string apiKey,
            IEnumerable<string> deploymentNames)
        {
            Endpoint = endpoint;
            ApiKey = apiKey;
            // Blank and null names are dropped and a null list becomes empty, so IsValid fails
            // when no usable deployment name remains.
            DeploymentNames = (deploymentNames ?? Enumerable.Empty<string>())
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .ToList();
        }

        /// <summary>
        /// Valid only with an endpoint, a key and at least one deployment name.
        /// </summary>
        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Endpoint) &&
                   !string.IsNullOrWhiteSpace(ApiKey) &&
                   DeploymentNames.Count > 0;
        }
    }
}
