/*
 * Holds an endpoint and API key for Azure Document Intelligence and checks that both are present.
 */
namespace Fenleno.DocumentAi.Azure
{
    public class AzureDocumentIntelligenceServiceCredentials : AiServiceCredentials
    {
        public sealed override string Endpoint { get; set; }
        public sealed override string ApiKey { get; set; }

        public AzureDocumentIntelligenceServiceCredentials(string endpoint, string apiKey)
        {
            this.Endpoint = endpoint;
            this.ApiKey = apiKey;
        }

        /// <summary>
        /// Whitespace-only values count as missing, and no format check is made.
        /// </summary>
        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(this.Endpoint) && !string.IsNullOrWhiteSpace(this.ApiKey);
        }
    }
}
