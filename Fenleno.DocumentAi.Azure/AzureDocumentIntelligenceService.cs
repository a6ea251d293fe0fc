/*
 * Exposes Azure Document Intelligence as an AI service. The constructor builds an administration
 * client and an analysis client from the same endpoint and key. InitializeModels pairs five
 * prebuilt extraction models, all sharing the analysis client, with one AzureCustomClassifier for
 * each custom classifier listed on the account. Both listing methods turn a service failure into a
 * logged warning and an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Azure;
using Azure.AI.DocumentIntelligence;
using NLog;
using Fenleno.DocumentAi.Azure.Models;

namespace Fenleno.DocumentAi.Azure
{
    public class AzureDocumentIntelligenceService : AiService
    {
        private static ILogger Logger { get; } = LogManager.GetCurrentClassLogger();

        private readonly AiServiceCredentials _credentials;
        private readonly DocumentIntelligenceAdministrationClient _documentIntelligenceAdminClient;
        private readonly DocumentIntelligenceClient _documentIntelligenceClient;

        public override string ServiceKey => "AzureDocumentIntelligenceService";
        public override string ServiceName => "Azure Document Intelligence";

        /// <summary>
        /// Passes null credentials to the base and leaves _credentials and both client fields null.
        /// </summary>
        protected  AzureDocumentIntelligenceService() : base(null)
        {
        }

        public AzureDocumentIntelligenceService(AiServiceCredentials azureCredentials) : base(azureCredentials)
        {
            _credentials = azureCredentials;

            // new Uri throws when the endpoint is null or not an absolute URI, so bad credentials
            // fail here at construction rather than on the first request.
            _documentIntelligenceAdminClient = new DocumentIntelligenceAdministrationClient(new Uri(_credentials.Endpoint), new AzureKeyCredential(_credentials.ApiKey));
            _documentIntelligenceClient = new DocumentIntelligenceClient(new Uri(_credentials.Endpoint), new AzureKeyCredential(_credentials.ApiKey));
        }

        protected override Dictionary<AiActionType, List<IAiModel>> InitializeModels()
        {
            var extractionModels = new List<IAiModel>
            {
                new Models.PrebuiltRead.AzurePrebuiltReadModel(_documentIntelligenceClient),
                new Models.PrebuiltLayout.AzurePrebuiltLayoutModel(_documentIntelligenceClient),
                new Models.PrebuiltInvoice.AzurePrebuiltInvoiceModel(_documentIntelligenceClient),
                new Models.PrebuiltReceipt.AzurePrebuiltReceiptModel(_documentIntelligenceClient),
                new Models.PrebuiltContract.AzurePrebuiltContractModel(_documentIntelligenceClient),
            };

            // The classifier list is fetched from the service each time this runs. If listing
            // fails, the Classify entry holds an empty list.
            var classifierModels = GetClassifiers();

            return new Dictionary<AiActionType, List<IAiModel>>
            {
                { AiActionType.Extract, extractionModels },
                { AiActionType.Classify, classifierModels }
            };
        }

        public List<IAiModel> GetClassifiers()
        {
            // Each classifier gets its own client built from the stored endpoint and key, plus its
            // id and the names of its document types.
            return new List<IAiModel>(GetCustomClassifiers().Select(modelDetail => new AzureCustomClassifier(_credentials.Endpoint, _credentials.ApiKey, modelDetail.ClassifierId, modelDetail.DocumentTypes)).ToList());
        }

        public IEnumerable<DocumentClassifierDetails> GetCustomClassifiers()
        {
            try
            {
                // ToList reads every page of the listing inside the try, so errors raised while
                // paging are caught as well.
                return _documentIntelligenceAdminClient.GetClassifiers().ToList();
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to get Azure Document Intelligence custom classifiers");
                return new List<DocumentClassifierDetails>();
            }
        }

        public IEnumerable<DocumentModelDetails> GetExtractionModels()
        {
            try
            {
                return _documentIntelligenceAdminClient.GetModels().ToList();
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to get Azure Document Intelligence extraction models");
                return new List<DocumentModelDetails>();
            }
        }
    }
}
