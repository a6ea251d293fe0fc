/*
 * Holds the endpoint and Azure app-registration values the Foundry service needs, and reports
 * itself valid only when all four are non-blank.
 */
namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    public class MicrosoftFoundryServiceCredentials : AiServiceCredentials
    {
        public sealed override string Endpoint { get; set; }
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// ApiKey is another name for ClientSecret, so setting either one changes both.
        /// </summary>
        public sealed override string ApiKey { get => ClientSecret; set => ClientSecret = value; }
        public MicrosoftFoundryServiceCredentials(string endpoint, string tenantId, string clientId, string clientSecret)
        {
            Endpoint = endpoint;
            TenantId = tenantId;
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Endpoint)
                && !string.IsNullOrWhiteSpace(ClientSecret)
                && !string.IsNullOrWhiteSpace(TenantId)
                && !string.IsNullOrWhiteSpace(ClientId);
        }
    }
}
