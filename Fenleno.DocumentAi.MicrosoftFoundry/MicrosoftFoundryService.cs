/*
 * Connects to a Microsoft Foundry project with a client-secret credential, lists the project's
 * deployments, and turns each one into a classification model and an extraction model through
 * MicrosoftFoundryLlmModelFactory. It passes itself to each model so the model can later ask it
 * for an access token and the inference endpoint. InitializeModels drives the discovery.
 * GetAccessToken and GetInferenceEndpoint are called by the models on every chat request. The
 * credential, project client and token scope are built once in the public constructor and shared
 * by every model the service creates.
 */
using Azure.AI.Projects;
using Azure.Core;
using Azure.Identity;
using System;
using System.ClientModel;
using System.Collections.Generic;
using Fenleno.DocumentAi.MicrosoftFoundry.Models;
using Fenleno.ExtensionKit.Common;

namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    public partial class MicrosoftFoundryService : AiService
    {
        private static NLog.ILogger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

        private readonly MicrosoftFoundryServiceCredentials _credentials;
        private readonly ClientSecretCredential _clientCredential;
        private readonly AIProjectClient _aiProjectClient;
        /// <summary>
        /// Token scope shared by every GetAccessToken call.
        /// </summary>
        private readonly TokenRequestContext _tokenRequestContext;

        public override string ServiceKey => "MicrosoftFoundryService";

        public override string ServiceName => "Microsoft Foundry";

        /// <summary>
        /// Leaves the credentials and every client null, so GetAccessToken, GetInferenceEndpoint
        /// and model discovery need the public constructor.
        /// </summary>
        protected MicrosoftFoundryService() : base(null)
        {
        }

        public MicrosoftFoundryService(MicrosoftFoundryServiceCredentials azureCredentials) : base(azureCredentials)
        {
            _credentials = azureCredentials;
            _clientCredential = new ClientSecretCredential(_credentials.TenantId, _credentials.ClientId, _credentials.ClientSecret);
            _aiProjectClient = new AIProjectClient(new Uri(_credentials.Endpoint), _clientCredential);
            // Scope for Azure Cognitive Services tokens, built once here rather than per request.
            _tokenRequestContext = new TokenRequestContext(["https://cognitiveservices.azure.com/.default"]);
        }

        public string GetAccessToken()
        {
            try
            {
                // Blocks on the async token call. Exceptions are logged and rethrown, so the
                // calling model's request fails instead of going out without a token.
                var accessToken = _clientCredential.GetTokenAsync(_tokenRequestContext).GetAwaiter().GetResult();
                return accessToken.Token;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to acquire access token for Microsoft Foundry service.");
                throw;
            }
        }

        public Uri GetInferenceEndpoint()
        {
            // Strip any path suffix — "https://host/anything" becomes "https://host"
            var baseUri = new Uri(_credentials.Endpoint);
            return new Uri(baseUri.GetLeftPart(UriPartial.Authority) + "/openai/v1");
        }

        protected override Dictionary<AiActionType, List<IAiModel>> InitializeModels()
        {
            var extractionModels = new List<IAiModel>();
            var classifierModels = new List<IAiModel>();

            // Each action type lists the deployments separately, so the service is called twice.
            // If one call fails, its list stays empty while the other may still fill. Both keys
            // are present in the result either way.
            if (TryGetDeployedModels(AiActionType.Extract, out var deployedModelsExtraction))
            {
                extractionModels.AddRange(deployedModelsExtraction);
            }
            if (TryGetDeployedModels(AiActionType.Classify, out var deployedModelsClassification))
            {
                classifierModels.AddRange(deployedModelsClassification);
            }

            var modelDict = new Dictionary<AiActionType, List<IAiModel>>
            {
                { AiActionType.Extract, extractionModels },
                { AiActionType.Classify, classifierModels }
            };

            return modelDict;
        }

        private bool TryGetDeployedModels(AiActionType modelType, out List<IAiModel> deployedModels)
        {
            deployedModels = new List<IAiModel>();

            try
            {
                var deployments = _aiProjectClient.Deployments.GetDeployments();

                foreach (var deployment in deployments)
                {
                    // Every deployment becomes a model of the requested type, with no filtering by
                    // what the deployment can do.
                    deployedModels.Add(MicrosoftFoundryLlmModelFactory.CreateModel(modelType, deployment.Name, this));
                }
                Logger.Info($"Retrieved {deployedModels.Count} models for action type '{modelType}' from Microsoft Foundry service.");

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error retrieving models for action type '{modelType}' from Microsoft Foundry service.");
                // The out list may already be partly filled here, but InitializeModels ignores it
                // when false is returned.
                return false;
            }
        }
    }
}
