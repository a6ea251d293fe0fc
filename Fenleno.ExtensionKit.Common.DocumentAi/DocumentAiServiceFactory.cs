/*
 * Builds the set of Document AI services that a license enables, keyed by the name of each
 * concrete service type. GetAiServices runs one Try method for each provider, and each attempt is
 * logged as an Operation. A provider yields a real service when the license carries every
 * credential field and the credentials pass IsValid. It yields a mock when those fields are
 * missing and MockAiServices is true, and otherwise it is skipped. Exceptions are logged as
 * warnings and treated as "no service", so the result can be empty but is never null.
 */
using System;
using System.Collections.Generic;
using NLog;
using Fenleno.DocumentAi.Azure;
using Fenleno.DocumentAi.Azure.Mock;
using Fenleno.DocumentAi.MicrosoftFoundry;
using Fenleno.DocumentAi.MicrosoftFoundry.Mock;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.VAF.Logging;
using AiService = Fenleno.DocumentAi.AiService;

namespace Fenleno.ExtensionKit.Common.DocumentAi;

public static class DocumentAiServiceFactory
{
    /// <summary>
    /// The logger
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Each key is added at most once, so Add cannot throw on duplicates. For example, a license
    /// with only Azure credentials gives one entry keyed "AzureDocumentIntelligenceService".
    /// </summary>
    public static Dictionary<string, AiService> GetAiServices(License license, AppContext appContext)
    {
        using var operation = new Operation(Log, "Initializing AI service(s) from the license",
            LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);

        var result = new Dictionary<string, AiService>();

        // The null check guards against a true result that carries no instance, so no null value
        // enters the dictionary.
        if (TryGetAzureDocumentIntelligenceService(license, out var azureDocumentAiService) &&
            azureDocumentAiService != null)
        {
            result.Add(nameof(AzureDocumentIntelligenceService), azureDocumentAiService);
        }

        if (TryGetMicrosoftFoundryService(license, appContext, out var microsoftFoundryService) &&
            microsoftFoundryService != null)
        {
            result.Add(nameof(MicrosoftFoundryService), microsoftFoundryService);
        }

        return result;
    }

    public static bool TryGetAzureDocumentIntelligenceService(License license,
        out AzureDocumentIntelligenceService azureDocumentIntelligenceService)
    {
        try
        {
            using var operation = new Operation(Log, "Initializing AI Document Intelligence service from the license",
                LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);

            // Assigning null first satisfies the out contract on every path, so each false return
            // leaves the output null.
            azureDocumentIntelligenceService = null;

            // Both fields must be non-null to try real credentials. If they are present but fail
            // IsValid, the else-if below is not reached, so no mock is created even when mocking
            // is enabled.
            if (license?.AzureDocumentIntelligenceEndpoint != null && license.AzureDocumentIntelligenceApiKey != null)
            {
                var credentials = new AzureDocumentIntelligenceServiceCredentials(
                    license?.AzureDocumentIntelligenceEndpoint,
                    license?.AzureDocumentIntelligenceApiKey);
                if (credentials.IsValid())
                {
                    azureDocumentIntelligenceService = new AzureDocumentIntelligenceService(credentials);
                    Log.Info("Initalized Azure Document Intelligence service.");
                    return true;
                }
            }
            else if (license?.MockAiServices == true)
            {
                azureDocumentIntelligenceService = new MockAzureDocumentIntelligenceService();
                Log.Info("Initalized mock Azure Document Intelligence service.");
                return true;
            }

            // This is reached when credentials are present but invalid, or when they are absent
            // and mocking is off. Cancel is called only here, not on a success path.
            Log.Debug("Skipping initialization of Azure Intelligence services.");
            operation.Cancel();
            return false;
        }
        catch (Exception e)
        {
            // The catch covers failures in building credentials, in validation or in the
            // constructor, and the method still reports failure through false and a null output.
            Log.Warn(e, "An error occurred initializing Azure Intelligence service. Skipping initialization.");
            azureDocumentIntelligenceService = null;
            return false;
        }
    }

    private static bool TryGetMicrosoftFoundryService(License license,
        AppContext appContext,
        out MicrosoftFoundryService microsoftFoundryService)
    {
        try
        {
            using var operation = new Operation(Log, "Initializing Microsoft Foundry service from the license",
                LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations);

            microsoftFoundryService = null;

            // In the document action handler context, Foundry is never created, whatever the
            // license holds. This return happens before any license check, without the skip log or
            // Cancel.
            if (appContext == AppContext.DocumentActionHandler)
            {
                return false;
            }

            // All four Foundry fields must be non-null. As with Azure, present but invalid
            // credentials produce no mock.
            if (license?.MicrosoftFoundryEndpoint != null && license?.MicrosoftFoundryTenantId != null &&
                license?.MicrosoftFoundryClientId != null && license?.MicrosoftFoundryClientSecret != null)
            {
                var credentials = new MicrosoftFoundryServiceCredentials(
                    license?.MicrosoftFoundryEndpoint,
                    license?.MicrosoftFoundryTenantId,
                    license?.MicrosoftFoundryClientId,
                    license?.MicrosoftFoundryClientSecret);
                if (credentials.IsValid())
                {
                    microsoftFoundryService = new MicrosoftFoundryService(credentials);
                    Log.Info("Initalized Microsoft Foundry service.");
                    return true;
                }
            }
            else if (license?.MockAiServices == true)
            {
                microsoftFoundryService = new MockMicrosoftFoundryService();
                Log.Info("Initalized mock Microsoft Foundry service.");
                return true;
            }

            Log.Debug("Skipping initialization of Microsoft Foundry service.");
            operation.Cancel();
            return false;
        }
        catch (Exception e)
        {
            Log.Warn(e, "An error occurred initializing Microsoft Foundry service. Skipping initialization.");
            microsoftFoundryService = null;
            return false;
        }
    }
}
