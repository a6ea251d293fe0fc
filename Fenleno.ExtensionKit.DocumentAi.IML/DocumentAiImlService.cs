/*
 * Hosts the document AI intelligence service in the vault. It builds the suggestion provider,
 * exposes the terms the AI models can output, supplies the default configuration and validation,
 * and renders a status dashboard. Construct prepares everything else in order: logging, then
 * tracing, then the static DocAiServices map built from the license, then the configured
 * classifier model and a rebuilt terminology. Only after that does it hand this service to a new
 * provider. The terminology and the dashboard both read DocAiServices, so they reflect the last
 * Construct call, and the map has no entries before that. License is a public setter, so the
 * application can replace it when its license changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.Framework.Applications;
using MFiles.Extensibility.Framework.IntelligenceServices;
using MFiles.Extensibility.Framework.Terminologies;
using MFiles.Extensibility.IntelligenceServices;
using MFiles.Extensibility.Terminologies;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Configuration.Logging.NLog;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Fenleno.DocumentAi;
using Fenleno.DocumentAi.Azure;
using Fenleno.ExtensionKit.Common;
using Constants = Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Dashboard;
using Fenleno.ExtensionKit.Common.DocumentAi;
using Fenleno.ExtensionKit.DocumentAi.IML.Config;
using Fenleno.ExtensionKit.DocumentAi.IML.Properties;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.DocumentAi.IML;

/// <summary>
/// Ai Service implementation.
/// </summary>
public partial class DocumentAiImlService :
    IntelligenceService<IntelligenceServiceConfiguration<DocumentAiImlConfiguration>>
{
    /// <summary>
    /// Gets name of the IML service.
    /// </summary>
    public override string Name => ApplicationContext.Name;

    /// <summary>
    /// Gets GUID of the IML service.
    /// </summary>
    public override Guid Guid => ApplicationContext.Guid;

    /// <summary>
    /// Gets or sets the application license.
    /// </summary>
    public License License { get; set; }

    /// <summary>
    /// Gets or sets Open Telemetry Traceability provider.
    /// </summary>
    public TracerProvider TracerProvider { get; set; }

    /// <summary>
    /// Gets or sets logger for the service.
    /// </summary>
    public ILogger Logger { get; set; }

    /// <summary>
    /// Available document AI services by name.
    /// </summary>
    public static Dictionary<string, AiService> DocAiServices { get; set; } = new Dictionary<string, AiService>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentAiImlService"/> class.
    /// </summary>
    /// <param name="operationContext">Operation context.</param>
    /// <param name="vaultApplication">Vault application hosting the service.</param>
    /// <param name="license">License of the application.</param>
    public DocumentAiImlService(IOperationContext operationContext, VaultApplication vaultApplication, License license) : base(
        operationContext, vaultApplication)
    {
        // The license given here is kept until the License setter replaces it.
        License = license;
    }

    /// <summary>
    /// Returns the provider object.
    /// </summary>
    /// <param name="instanceName">Name of the provider instance.</param>
    /// <param name="structureConfig">Configuration of the provider structure.</param>
    /// <param name="hasConfigurationErrors">Whether the configuration has errors or not.</param>
    /// <returns>Suggestion provider.</returns>
    public override IIntelligenceProvider Construct(string instanceName,
        IntelligenceServiceConfiguration<DocumentAiImlConfiguration> structureConfig,
        bool hasConfigurationErrors)
    {
        // A new NLog manager is installed and initialized with the vault and the configured
        // logging settings first, because StartTracing and the later steps write through Logger.
        LogManager.Current = new NLogLogManager();
        LogManager.Initialize(ApplicationContext.PermanentVault, structureConfig.CustomConfiguration.LoggingConfiguration);
        Logger = LogManager.GetLogger(GetType());

        // Tracing starts only after the logger exists, so exporter endpoints and tracing failures
        // can be logged.
        StartTracing(ApplicationContext.PermanentVault, structureConfig.CustomConfiguration.LoggingConfiguration);

        // The map is filled locally and assigned in one step, so readers of DocAiServices see
        // either the old map or the complete new one. Because the property is static, every
        // instance of this class shares the map.
        Dictionary<string, AiService> svc = new();
        // The Azure service is registered only when the factory reports success and returns an
        // instance. Its key is the class name, which is the value the classifier configuration's
        // Service setting must match.
        if (DocumentAiServiceFactory.TryGetAzureDocumentIntelligenceService(License, out var azDocumentIntelligenceService) &&
            azDocumentIntelligenceService != null)
        {
            svc.Add(nameof(AzureDocumentIntelligenceService), azDocumentIntelligenceService);
        }

        DocAiServices = svc;

        // The model and the service must both be set, and the service must be in the map.
        // Otherwise no classifier model is selected.
        var modelName = structureConfig.CustomConfiguration?.ClassifierConfiguration?.Model;
        var serviceName = structureConfig.CustomConfiguration?.ClassifierConfiguration?.Service;
        if (!string.IsNullOrEmpty(modelName) &&
            !string.IsNullOrEmpty(serviceName) &&
            DocAiServices.TryGetValue(serviceName, out var service))
        {
            service.SetSelectedClassifierModel(modelName);
        }

        // The terminology is rebuilt here so it reflects the services just registered.
        InitializeTerminology();


        return new DocumentAiImlProvider(instanceName, structureConfig, this);
    }

    /// <summary>
    /// Starts as an empty terminology. InitializeTerminology replaces this object rather than
    /// clearing it.
    /// </summary>
    protected TerminologyRaw Terminology = new(null);

    /// <inheritdoc />
    public override ITerminology GetTerminology(IOperationContext operationContext, string providerId)
    {
        // The terminology is rebuilt on every request, so the returned terms match the current
        // DocAiServices.
        InitializeTerminology();
        return Terminology;
    }

    /// <summary>
    /// Loads the output terms of the models of all available AI services and adds them to the terminology.
    /// </summary>
    protected void InitializeTerminology()
    {
        // A fresh object is created on each call, so terms from services that are no longer
        // registered do not remain.
        Terminology = new TerminologyRaw(null);
        var terms = new List<string>();

        foreach (var pair in DocAiServices)
        {
            var serviceName = pair.Key;
            var service = pair.Value;
            // Services without models, null model groups, models without output terms and blank
            // terms are all skipped rather than causing a failure.
            var models = service?.Models;
            if (models == null)
            {
                continue;
            }

            foreach (var value in models.Values)
            {
                if (value == null)
                {
                    continue;
                }

                foreach (var model in value)
                {
                    if (model?.OutputTerms == null)
                    {
                        continue;
                    }

                    foreach (var term in model.OutputTerms)
                    {
                        // Terms containing the __FILE__ marker are left out of the terminology.
                        if (string.IsNullOrWhiteSpace(term) || term.Contains("__FILE__"))
                        {
                            continue;
                        }
                        // Each term is prefixed with its service and model, so equal terms from
                        // different models stay distinct. For example, the term Total of model
                        // invoice in AzureDocumentIntelligenceService becomes
                        // "[AzureDocumentIntelligenceService invoice] Total".
                        string prefix = $"[{serviceName} {model.ModelId}] ";
                        terms.Add(prefix + term);
                    }
                }
            }
        }

        // When no terms were found, the thesaurus is left empty.
        if (terms.Count > 0)
        {
            Terminology.Thesaurus.AddRootTermsAsTypes(terms.ToArray());
        }
    }

    /// <summary>
    /// Get default configuration in JSON format.
    /// </summary>
    /// <param name="operationContext">Operation context.</param>
    /// <param name="instance">Name of the configuration instance.</param>
    /// <returns>Default JSON configuration string, or null if there isn't any.</returns>
    public override string GetDefaultConfigurationString(IOperationContext operationContext, string instance)
    {
        try
        {
            // The default configuration is the embedded resource decoded as UTF-8. If loading
            // fails, a warning is logged and an empty JSON object is returned instead.
            return Encoding.UTF8.GetString(Resources.DefaultConfiguration);
        }
        catch (Exception e)
        {
            Logger.Warn(e, $"Failed to load default configuration, returning empty configuration.");
            return "{}";
        }
    }

    /// <summary>
    /// Runs custom validation specific to the used services.
    /// </summary>
    /// <param name="operationContext">Operation context.</param>
    /// <param name="instance">Configuration instance.</param>
    /// <param name="newConfiguration">New configuration (i.e., configuration to be validated).</param>
    /// <returns>Validation findings.</returns>
    public override IEnumerable<MFiles.VAF.Configuration.ValidationFinding> RunCustomValidation(IOperationContext operationContext,
        string instance, IntelligenceServiceConfiguration<DocumentAiImlConfiguration> newConfiguration)
    {
        // Validation is delegated to the custom configuration. A missing configuration yields
        // null, not an empty set of findings.
        return newConfiguration?.CustomConfiguration?.RunCustomValidation();
    }

    /// <inheritdoc />
    public override string GetDashboardContent(IOperationContext operationContext, string instance)
    {
        // The dashboard is rebuilt on every call from three parts in this order: application info,
        // license status and the enabled AI services. RefreshInterval is set to 30.
        StatusDashboard dashboard = new()
        {
            RefreshInterval = 30
        };

        var dashboardContentCollection = new DashboardContentCollection();
        dashboardContentCollection.Add(ApplicationInfoDashboardContent());
        dashboardContentCollection.Add(License.GenerateLicenseDashboardContent());
        dashboardContentCollection.Add(AddAiServicesEnabledPart());
        dashboard.AddContent(dashboardContentCollection);

        return dashboard.ToString();
    }

    private DashboardCustomContent ApplicationInfoDashboardContent()
    {
        var appInfo = ApplicationContext.ApplicationInfo;

        // The name, version and publisher come from the application info and are HTML-encoded
        // before being placed in the markup. The rest of the text is fixed.
        return new DashboardCustomContent(
            $"<h2>{WebUtility.HtmlEncode($"{appInfo.Name} {appInfo.Version}")}</h2>" +
            $"<p>{WebUtility.HtmlEncode($"Published by {appInfo.Publisher}")}" +
            "<br/><br/>For all issues and inquiries, contact us at <em>support@vendor.example</em>.<br/>" +
            "By using this software, you accept the license agreement at <em>go.vendor.example/eula</em>.</p>");
    }

    private DashboardCustomContent AddAiServicesEnabledPart()
    {
        // Reflects the current DocAiServices map, which has no entries until Construct has run.
        return new DashboardCustomContent(DocAiServices.GenerateServicesEnabledParagraph());
    }

    /// <summary>
    /// Builds the OpenTelemetry tracer provider. Traces are tagged with the vault's GUID and name,
    /// outgoing HTTP calls and the IML activity sources are recorded, and each configured Seq
    /// target gets an OTLP exporter.
    /// </summary>
    private void StartTracing(MFilesAPI.Vault vault, Fenleno.VAF.Logging.Configuration.ExtendedLoggingConfiguration loggingConfiguration)
    {
        try
        {
            var tracerProviderBuilder = Sdk.CreateTracerProviderBuilder()
                .ConfigureResource(resource => resource.AddService("Fenleno.ExtensionKit.DocumentAi.IML")
                    .AddAttributes(new Dictionary<string, object>
                    {
                        ["mfiles.vault.guid"] = vault.GetGUID() ?? "",
                        ["mfiles.vault.name"] = vault.Name ?? "",
                    }))
                .AddHttpClientInstrumentation(options =>
                {
                    options.RecordException = true;
                    // Each HTTP span gets the request host as a tag and a display name made of the
                    // method followed by the full URI.
                    options.EnrichWithHttpWebRequest = (activity, request) =>
                    {
                        activity.SetTag("http.request.host", request.RequestUri?.Host);
                        activity.DisplayName = $"{request.Method} {request.RequestUri}";
                    };
                    options.EnrichWithException = (activity, exception) =>
                    {
                        // Failed requests carry the exception's stack trace as a span tag.
                        activity.SetTag("stack_trace", exception.StackTrace);
                    };
                    // Requests with the OPTIONS method, and requests to any host whose name
                    // contains "seq", are not traced.
                    options.FilterHttpWebRequest = ctx =>
                        !string.Equals(ctx.Method, "Options", StringComparison.InvariantCultureIgnoreCase) &&
                        !ctx.RequestUri.Host.Contains("seq");
                })
                .AddSource(Constants.TraceActivity.ActivitySourcesIml);

            // A null logging configuration or target list means no exporters are added. The
            // provider is still built but sends traces nowhere.
            foreach (var configuration in loggingConfiguration?.SeqTargetConfigurations ?? new List<Fenleno.VAF.Logging.Configuration.Targets.SeqTargetConfiguration>())
            {
                if (!string.IsNullOrWhiteSpace(configuration?.ServerUrl))
                {
                    // A trailing slash on the server URL is removed before the OTLP traces path is
                    // appended, so a URL written with or without the slash gives the same
                    // endpoint.
                    var url = configuration.ServerUrl.TrimEnd('/') + "/ingest/otlp/v1/traces";
                    tracerProviderBuilder = tracerProviderBuilder.AddOtlpExporter(exporter =>
                    {
                        exporter.Endpoint = new Uri(url);
                        exporter.Protocol = OtlpExportProtocol.HttpProtobuf;
                        // The target's API key is sent in the X-Seq-ApiKey header, and exports use
                        // HTTP with protobuf encoding.
                        exporter.Headers = "X-Seq-ApiKey=" + configuration.ApiKey;
                    });
                    Logger.Debug($"Adapter is configured to send traces to {url}.");
                }
            }

            // TracerProvider is assigned only when building succeeds. On any exception it keeps
            // its previous value, and the warning is logged if a logger exists.
            TracerProvider = tracerProviderBuilder.Build();
        }
        catch (Exception e)
        {
            Logger?.Warn(e, $"Tracing initialization failed.");
        }
    }
}
