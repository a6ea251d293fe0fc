/*
 * Base for AI service providers. On first access, Models calls the subclass's InitializeModels and
 * caches the per-action model table. The selected classifier is accepted only if it matches a
 * model listed under Classify. ToString shows the service name with shortened credentials.
 */
using System;
using System.Collections.Generic;

namespace Fenleno.DocumentAi;

public abstract class AiService : IAiService
{
    /// <summary>
    /// Display shows at most the first 10 endpoint characters and the first 5 API key characters.
    /// </summary>
    private const int UnmaskedEndpointCharacters = 10;
    private const int UnmaskedApiKeyCharacters = 5;

    private Dictionary<AiActionType, List<IAiModel>>? _models;

    private string? _selectedClassifierModel;
    public abstract string ServiceName { get; }
    public abstract string ServiceKey { get; }

    protected abstract Dictionary<AiActionType, List<IAiModel>> InitializeModels();
    private AiServiceCredentials Credentials { get; }
    public Dictionary<AiActionType, List<IAiModel>> Models {
        // InitializeModels runs on the first read only; the protected setter replaces the cached
        // table.
        get { return _models ?? (_models = InitializeModels()); }
        protected set { _models = value; }
    }

    public string? SelectedClassifierModel => _selectedClassifierModel;

    /// <summary>
    /// Null or empty clears the selection, as does an id with no exact ModelId match among the
    /// Classify models; reading Models here may trigger initialization.
    /// </summary>
    public void SetSelectedClassifierModel(string? modelId)
    {
        if (string.IsNullOrEmpty(modelId))
        {
            _selectedClassifierModel = null;
            return;
        }

        if (!Models.TryGetValue(AiActionType.Classify, out var models))
        {
            _selectedClassifierModel = null;
            return;
        }

        var exists = models.Exists(m => m.ModelId == modelId);

        _selectedClassifierModel = exists ? modelId : null;
    }

    protected AiService(AiServiceCredentials credentials)
    {
        Credentials = credentials;
    }

    public override string ToString()
    {
        // Unless both endpoint and API key are set, only the service name is shown.
        if (string.IsNullOrEmpty(Credentials?.Endpoint) || string.IsNullOrEmpty(Credentials?.ApiKey))
        {
            return ServiceName; 
        }

        return $"{ServiceName} ({GetMaskedCredentialsEndpoint()}, {GetMaskedCredentialsApiKey()})";
    }

    private string GetMaskedCredentialsEndpoint()
    {
        var endpoint = Credentials?.Endpoint;
        return string.IsNullOrEmpty(endpoint)
            ? string.Empty
            : $"{endpoint.Substring(0, Math.Min(UnmaskedEndpointCharacters, endpoint.Length))}...";
    }

    private string GetMaskedCredentialsApiKey()
    {
        var apiKey = Credentials?.ApiKey;
        // Example: key "abcdefgh" shows as "abcde***"; a key of 5 characters or fewer is shown
        // whole before "***".
        return string.IsNullOrEmpty(apiKey)
            ? string.Empty
            : $"{apiKey.Substring(0, Math.Min(UnmaskedApiKeyCharacters, apiKey.Length))}***";
    }
}
