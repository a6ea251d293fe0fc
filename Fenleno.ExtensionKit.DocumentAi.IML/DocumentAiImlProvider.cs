/*
 * Provides metadata suggestions for a file through the M-Files intelligence service interface,
 * using Document AI models. ExtractMetadata first reads the object's class; if there is none and a
 * classifier is configured, GetClassifyMetadataResult asks for a document type, adds a class
 * suggestion and maps the type to a class ID. That class ID then selects the extraction models,
 * and GetExtractDocumentMetadataResults runs each one on a single file. Only suggestions whose
 * terms the service declaration lists for that service and model are kept, and
 * GetTermMFilesDataType builds that list from terms of the form "[service model] term".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.Extensibility;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.Framework.IntelligenceServices;
using MFiles.Extensibility.IntelligenceServices;
using MFilesAPI;
using NLog;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.DocumentAi.IML.Helpers;
using Fenleno.VAF.Logging;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.ExtensionKit.DocumentAi.IML
{
	/// <summary>
	/// Data extraction service provider powered by Document AI
	/// </summary>
	public class DocumentAiImlProvider : MarshalByRefObject, IIntelligenceProvider
	{
		/// <summary>
		/// The configuration
		/// </summary>
		public IntelligenceServiceConfiguration<Config.DocumentAiImlConfiguration> Configuration { get; set; }

		/// <summary>
		/// The name of this service
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// The reference to the M-Files Vault
		/// </summary>
		public Vault Vault { get; protected set; }

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The declaration for this data extraction provider
		/// </summary>
		public IntelligenceServiceDeclaration Declaration { get
			{
				return Configuration.Declaration;
			} }

		/// <summary>
		/// Gets a flag indicating whether this provider supports extracting metadata
		/// </summary>
		public bool CanExtractMetadata => true;

		/// <summary>
		/// ExtractMetadata checks this for null and returns an empty result when it is missing.
		/// </summary>
		public DocumentAiImlService Service { get; protected set; }

		/// <summary>
		/// Instantiates a new instance of the Document AI data extraction provider
		/// </summary>
		/// <param name="name">The name of the provider (from license)</param>
		/// <param name="configuration">The configuration to use</param>
		public DocumentAiImlProvider(string name, IntelligenceServiceConfiguration<Config.DocumentAiImlConfiguration> configuration, DocumentAiImlService service)
		{
      Name = name;
      Configuration = configuration;
      Service = service;
    }

		/// <summary>
		/// Extracts metadata for the given file
		/// </summary>
		/// <param name="operationContext">The vault operation context</param>
		/// <param name="request">The request containing the file and existing metadata</param>
		/// <returns>The file metadata</returns>
		public MetadataResult ExtractMetadata(IOperationContext operationContext, MetadataRequest request)
		{
			// These scope properties tag every log line written during this call with the vault
			// and license holder. Each falls back to an empty string, so a missing vault or
			// license does not throw here.
			using (NLog.ScopeContext.PushProperty("Application", "Extension Kit Document AI"))
			using (NLog.ScopeContext.PushProperty("Customer", Service?.License?.LicensedTo ?? ""))
			using (NLog.ScopeContext.PushProperty("VaultName", operationContext?.TransactionVault?.Name ?? ""))
			using (NLog.ScopeContext.PushProperty("VaultGuid", operationContext?.TransactionVault?.GetGUID() ?? ""))
			using (Operation operation = new Operation(Log, request.GetLogMessage(), LogLevel.Debug, TraceActivity.ActivitySourceIml, TraceActivity.InternalOperations))
			{
				// Both stages fill this one result, and it is returned on every path, so an early
				// return after classification still carries the class suggestion.
				MetadataResult result = new MetadataResult { Cacheable = false };

				// Without a service or transaction vault neither stage can run, so the empty
				// result is returned.
				if (Service == null || operationContext?.TransactionVault == null)
				{
					Log.Warn("Cannot extract metadata. Service, file or vault is null.");

					operation.Cancel();
					return result;
				}

				// -1 means the request has no usable class value, and only that case triggers
				// classification.
				int classId = request.GetObjectClassId();
                
                ClassifierModel classifier = Configuration.CustomConfiguration.GetClassifierModel(DocumentAiImlService.DocAiServices);

				
				// Classification runs only for objects without a class and only when a classifier
				// model is configured; otherwise classId goes straight to extraction.
				if (classId == -1 && classifier != null)
				{
					Log.Info("No existing class found. Running classification.");

                    // The first file whose extension, with any leading dot removed, is in the
                    // classifier's list is used. Case is ignored, so "PDF" matches "pdf".
                    var fileContentSource = request?.FileContents?.FirstOrDefault(f => classifier.SupportedFileExtensions.Select(e => e.TrimStart('.')).Contains(f.Extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase));
                    if (fileContentSource == null)
                    {
                        Log.Warn("Cannot classify document. No file found with file format that supports classification.");
                        operation.Cancel();
                        return result;
                    }
					// The page selection applies only to PDF and TIFF files: ".PDF" becomes "pdf"
					// and gets the configured pages, while ".docx" gets an empty string.
					string fileExtension = fileContentSource.Extension.TrimStart('.').ToLowerInvariant();
					string pagesToProcess = fileExtension == "pdf" || fileExtension == "tiff" ? Configuration.CustomConfiguration.GetPagesToProcess() : "";

					// classId is always -1 inside this branch, so "-1" is the value passed here.
					if (!AiDocument.TryCreate(fileContentSource.GetFileStream(), "temp", fileContentSource.Extension, out var classificationDocument, classId.ToString(), pagesToProcess))
					{
						Log.Warn("Failed to create AI document from the provided file for classification.");
						operation.Cancel();
                        return result;
					}

					Dictionary<string, int> documentTypeMappings = Configuration.CustomConfiguration.GetClassifierDocumentTypeMappings();
					double confidenceThreshold = Configuration.CustomConfiguration.GetConfidenceThreshold();
					// On success classId is replaced by the mapped class ID. If classification
					// yields nothing usable, it stays -1 and the extraction models below are
					// looked up for -1.
					GetClassifyMetadataResult(result, classifier, classificationDocument, operationContext.TransactionVault, documentTypeMappings, confidenceThreshold, out classId);
				}

				// Models are chosen by the final class ID, so a class found by classification
				// selects that class's pipelines.
				List<ExtractionModel> extractionModels = Configuration.CustomConfiguration.GetExtractionModels(classId, DocumentAiImlService.DocAiServices);
                // Returning here still keeps any classification suggestion already added to
                // result.
                if (extractionModels == null || !extractionModels.Any())
                {
                    Log.Info("No extraction models configured for class ID {ClassId}.", classId);
                    operation.Cancel();
                    return result;
                }

                // Only the first model's supported extensions pick the file, and that same
                // document is then given to every model in the list.
                var supportedExtractionFile = request?.FileContents?.FirstOrDefault(f => extractionModels[0].SupportedFileExtensions.Select(e => e.TrimStart('.')).Contains(f.Extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase));

                if (supportedExtractionFile == null)
                {
                    Log.Warn("Cannot extract metadata. No file found with file format that supports extraction.");
                    operation.Cancel();
                    return result;
                }

                // An empty page string is passed here, unlike the configured pages used for
                // classification.
                if (!AiDocument.TryCreate(supportedExtractionFile.GetFileStream(), "temp", supportedExtractionFile.Extension, out var document, classId.ToString(), ""))
                {
                    Log.Warn("Failed to create AI document from the provided file.");
                    operation.Cancel();
                    return result;
                }

                // Every model appends to the same result, so the suggestions of several models for
                // one class are combined.
                foreach (var extractionModel in extractionModels)
                {
                    GetExtractDocumentMetadataResults(result, extractionModel, document, operationContext.TransactionVault);
                }

                return result;
            }
		}

		/// <summary>
		/// Runs one extraction model and adds its suggestions to result. A suggestion whose name is
		/// not in the declared term map is dropped without a log entry.
		/// </summary>
		private void GetExtractDocumentMetadataResults(MetadataResult result, ExtractionModel extractionModel, AiDocument document, Vault vault)
		{
            using (new Operation(Log, $"Extracting metadata with model {extractionModel.ModelId} and service {extractionModel.ServiceKey}",
						   LogLevel.Debug,
						   TraceActivity.ActivitySourceIml,
						   TraceActivity.ExternalConsumer))
            {
                AzureToMfSuggestionAdapter suggestionAdapter = new AzureToMfSuggestionAdapter();

                // The map is built for each model, because it holds only the terms declared for
                // this service key and model ID.
                IDictionary<string, MFDataType> termToMFilesDataType = GetTermMFilesDataType(
                vault, extractionModel.ServiceKey, extractionModel.ModelId,
				Declaration.Suggestions);

                // Extract
                IEnumerable<AiSuggestion> aiSuggestions = extractionModel.ExtractDocumentMetadata(document, null, "");
                foreach (var aiSuggestion in aiSuggestions ?? Enumerable.Empty<AiSuggestion>())
                {
                    if (termToMFilesDataType.TryGetValue(aiSuggestion.SuggestionName, out MFDataType mFilesDataType))
                    {
                        // A conversion failure is logged and skipped for that one suggestion, so
                        // the rest of this model and later models still run. The source label
                        // "[ServiceKey ModelId] Name" uses the same bracket form that TermParser
                        // reads from declaration terms.
                        try
                        {
                            // Convert to MetadataSuggestion 
                            IEnumerable<MetadataSuggestion> convertedSuggestions = suggestionAdapter
                                .ConvertSuggestion(aiSuggestion, mFilesDataType, $"[{extractionModel.ServiceKey} {extractionModel.ModelId}] {aiSuggestion.SuggestionName}");

                            // Store
                            foreach (var convertedSuggestion in convertedSuggestions ?? Enumerable.Empty<MetadataSuggestion>())
                            {
                                if (convertedSuggestion != null)
                                {
                                    Log.Info("Extracted suggestion for term '{Term}': {Suggestion}[{Confidence}%]", aiSuggestion.SuggestionName, convertedSuggestion, convertedSuggestion.Confidence);
                                    result.Suggestions.Add(convertedSuggestion);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warn(ex, "Error converting AI suggestion to M-Files metadata suggestion for term '{Term}' with model {ModelId} and service {ServiceKey}.", aiSuggestion.SuggestionName, extractionModel.ModelId, extractionModel.ServiceKey);
                        }
                    }
                }									
            }
			
        }


        /// <summary>
        /// Asks the classifier for the most confident document type. Below confidenceThreshold
        /// nothing is added and newClassId stays -1; otherwise a text class suggestion is added,
        /// and the type name is resolved to a class ID through MFilesHelpers.TryGetObjectClassId
        /// with the configured type mappings.
        /// </summary>
        private void GetClassifyMetadataResult(MetadataResult result, ClassifierModel classifier, AiDocument document, Vault vault, Dictionary<string, int> documentTypeMappings, double confidenceThreshold, out int newClassId)
		{
            using (Operation operation = new Operation(Log, $"Classifying with model {classifier.ModelId} and service {classifier.ServiceKey}",
						   LogLevel.Debug,
						   TraceActivity.ActivitySourceIml,
						   TraceActivity.ExternalConsumer))
            {
				// Assigned before any return because an out parameter must be set on every path;
				// -1 is the no-class value that ExtractMetadata checks.
				newClassId = -1;

                // Example: results of invoice at 0.92 and contract at 0.40 pick invoice. With a
                // threshold of 0.8 it is accepted; with a confidence of 0.75 it would be dropped.
                AiSuggestion aiSuggestion = classifier?
                    .ClassifyDocument(document)
                    .OrderByDescending(t => t.Confidence)
                    .FirstOrDefault();

                if (aiSuggestion == null)
                {
                    Log.Warn("No classification suggestion returned from model {ModelId} and service {ServiceKey}", classifier.ModelId, classifier.ServiceKey);
                    operation.Cancel();
                    return;
                }
                string className = aiSuggestion?.StringValue;

                // Only intended to set values for the Class metadata property
                if (aiSuggestion.Confidence < confidenceThreshold)
                {
                    Log.Info("Classification suggestion for class property has confidence {Confidence} below the minimum threshold of {Threshold}. Not setting class.", aiSuggestion.Confidence, confidenceThreshold);
                    return;
                }

                // The suggestion is added before the class lookup, so it stays in result even when
                // no class ID is found for the name.
                result.Suggestions.Add(new TextValueMetadataSuggestion($"[{classifier.ServiceKey} {classifier.ModelId}] AI suggested classification", className, aiSuggestion.Confidence, true));

				newClassId = MFilesHelpers.TryGetObjectClassId(vault, className, documentTypeMappings);
                Log.Info("Classified document as '{ClassName}' with confidence {Confidence}", className, aiSuggestion.Confidence);
            }
        }

		/// <summary>
		/// Maps each declared term for one service and model to the data type of its target
		/// property. A declaration counts only when its term parses as "[service model] term", the
		/// service and model match exactly including case, and its property ID is set and not -1.
		/// For example, "[svc m1] Total" bound to property 1050 maps Total to that property's data
		/// type. If a term is declared twice, the first declaration wins.
		/// </summary>
		private static Dictionary<string, MFDataType> GetTermMFilesDataType(Vault vault, string serviceKey, string modelId,
			IEnumerable<MetadataSuggestionDeclaration> declarations)
		{
			Log.Debug("Getting term to M-Files data type mapping for service '{ServiceKey}' and model '{ModelId}'", serviceKey, modelId);
			Dictionary<string, MFDataType> termToMFilesDataType = new Dictionary<string, MFDataType>();

			foreach (MetadataSuggestionDeclaration suggestionDeclaration in declarations ?? Enumerable.Empty<MetadataSuggestionDeclaration>())
			{
				ParsedTerm? parsedTerm = TermParser.ParseOrNull(suggestionDeclaration.Term);
				if (parsedTerm == null ||
				    serviceKey != parsedTerm.ServiceName ||
				    modelId != parsedTerm.ModelId)
				{
					continue;
				}

				if (suggestionDeclaration.PropertyDefId.HasValue &&
				    suggestionDeclaration.PropertyDefId.Value != -1 &&
				    !termToMFilesDataType.ContainsKey(parsedTerm.Term))
				{
					PropertyDef propertyDef = vault.PropertyDefOperations.GetPropertyDef(suggestionDeclaration.PropertyDefId.Value);
					termToMFilesDataType.Add(parsedTerm.Term, propertyDef.DataType);
				}
			}

			return termToMFilesDataType;
		}
	}
}
