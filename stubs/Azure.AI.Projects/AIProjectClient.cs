// Stand-in for Azure.AI.Projects.AIProjectClient and its Deployments sub-client (not served here):
// only what Fenleno.DocumentAi.MicrosoftFoundry MicrosoftFoundryService calls, listing the model deployments of a Foundry project.
// It really calls the project's REST endpoint ({endpoint}/deployments) with a bearer token from the
// given credential and reads the "value" array of the JSON reply.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using Azure.Core;

namespace Azure.AI.Projects
{
    public class AIProjectClient
    {
        internal const string ApiVersion = "v1";
        internal static readonly string[] Scopes = { "https://ai.azure.com/.default" };

        public AIProjectClient(Uri endpoint, TokenCredential credential)
        {
            Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            Credential = credential ?? throw new ArgumentNullException(nameof(credential));
            Deployments = new Deployments(this);
        }

        public Uri Endpoint { get; }

        internal TokenCredential Credential { get; }

        public virtual Deployments Deployments { get; }
    }

    /// <summary>
    /// The deployments of a project.
    /// </summary>
    public class Deployments
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly AIProjectClient _client;

        internal Deployments(AIProjectClient client) => _client = client;

        /// <summary>
        /// GET {endpoint}/deployments; follows "nextLink" when the service pages the list. A failed
        /// call throws RequestFailedException with the HTTP status.
        /// </summary>
        public virtual IEnumerable<AssetDeployment> GetDeployments(CancellationToken cancellationToken = default)
        {
            var token = _client.Credential.GetToken(new TokenRequestContext(AIProjectClient.Scopes), cancellationToken);
            var url = _client.Endpoint.AbsoluteUri.TrimEnd('/') + "/deployments?api-version=" + AIProjectClient.ApiVersion;
            var result = new List<AssetDeployment>();
            while (!string.IsNullOrEmpty(url))
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
                using var response = Http.SendAsync(request, cancellationToken).GetAwaiter().GetResult();
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw new RequestFailedException((int)response.StatusCode, $"Listing deployments failed: {(int)response.StatusCode} {body}");
                }

                using var json = JsonDocument.Parse(body);
                url = null;
                if (json.RootElement.TryGetProperty("value", out var items) && items.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in items.EnumerateArray())
                    {
                        result.Add(new AssetDeployment(
                            item.TryGetProperty("name", out var name) ? name.GetString() : null,
                            item.TryGetProperty("type", out var type) ? type.GetString() : null));
                    }
                }
                if (json.RootElement.TryGetProperty("nextLink", out var next) && next.ValueKind == JsonValueKind.String)
                {
                    url = next.GetString();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// One deployment as listed by the project.
    /// </summary>
    public class AssetDeployment
    {
        public AssetDeployment(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public string Type { get; }
    }
}
