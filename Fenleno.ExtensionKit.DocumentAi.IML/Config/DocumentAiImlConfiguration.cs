/*
 * Holds the classifier, extraction and logging settings edited in the configuration UI, and turns
 * them into concrete models by looking up the configured service names and model IDs in a
 * caller-supplied dictionary of AI services. The classifier section yields one classifier model, a
 * map from document type to class ID, a confidence threshold and a page selection. Every
 * extraction entry contributes its models for a given class ID. RunCustomValidation checks the
 * extraction list for repeated services and repeated class-model pairs. DocumentTypeMapping pairs
 * a document type, chosen from options listed by DocumentAiModelClassifiers, with a class.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.VAF.Logging.Configuration;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config
{
    [DataContract]
    public class DocumentAiImlConfiguration
    {
        /// <summary>
        /// Starts as an empty instance so a newly constructed configuration has a classifier
        /// section; the getters below still guard against it being null.
        /// </summary>
        [DataMember(Order = 1, Name = "ClassifierConfiguration")]
        [JsonConfEditor(
            Label = "Classifier configuration",
            HelpText = "Configure the classifier service and model for document classification."
        )]
        public DocumentAiClassifierConfiguration ClassifierConfiguration { get; set; } = new DocumentAiClassifierConfiguration();

        /// <summary>
        /// Each entry names one service with its own class-model pipelines; RunCustomValidation
        /// reports a service that appears in more than one entry.
        /// </summary>
        [DataMember(Order = 2, Name = "ExtractionConfiguration")]
        [JsonConfEditor(
            Label = "Extraction configurations",
            ChildName = "Extraction configuration",
            HelpText = "Configure one or more extraction services. Each extraction configuration can have its own service and pipeline of class-model mappings."
        )]
        public List<DocumentAiExtractionConfiguration> ExtractionConfigurations { get; set; } = new List<DocumentAiExtractionConfiguration>();

        /// <summary>
        /// The Security attribute limits viewing and changing this section to system
        /// administrators.
        /// </summary>
        [DataMember(Order = 3, Name = "LoggingConfiguration")]
        [JsonConfEditor(
            Label = "Logging configuration"
        )]
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SystemAdmin,
            ViewBy = SecurityAttribute.UserLevel.SystemAdmin
        )]
        public ExtendedLoggingConfiguration LoggingConfiguration { get; set; } = new ExtendedLoggingConfiguration();

        public ClassifierModel GetClassifierModel(Dictionary<string, AiService> aiServices)
        {
            // Returns null when the service or model is unset, the service is not in the given
            // dictionary or it has no classification models.
            if (string.IsNullOrEmpty(ClassifierConfiguration?.Service) ||
                string.IsNullOrEmpty(ClassifierConfiguration?.Model) ||
                !aiServices.TryGetValue(ClassifierConfiguration.Service, out var selectedService) ||
                !selectedService.Models.TryGetValue(AiActionType.Classify, out var classifierModels))
            {
                return null;
            }
            // Find returns the first model whose ModelId equals the configured one, or null; the
            // as cast also gives null when that model is not a ClassifierModel.
            return classifierModels
                .Find(t => t.ModelId.Equals(ClassifierConfiguration.Model)) as ClassifierModel;
        }

        public Dictionary<string, int> GetClassifierDocumentTypeMappings()
        {
            // Entries with no document type text or no class are skipped, so mappings (Invoice,
            // class 12), (blank, class 5) and (Receipt, no class) give {Invoice: 12}. Two kept
            // entries with the same document type make ToDictionary throw. With no classifier
            // section or no mappings, an empty dictionary is returned.
            return ClassifierConfiguration?.DocumentTypeMappings?
                .Where(m => m != null && !string.IsNullOrWhiteSpace(m.DocumentType) && m.Class != null)
                .ToDictionary(m => m.DocumentType, m => m.Class.ID) ?? new Dictionary<string, int>();
        }

        public List<ExtractionModel> GetExtractionModels(int classId, Dictionary<string, AiService> aiServices)
        {
            var extractionModels = new List<ExtractionModel>();
            // Returns an empty list, not null, when no extraction configurations exist.
            if (ExtractionConfigurations == null || ExtractionConfigurations.Count == 0)
            {
                return extractionModels;
            }

            // Gather extraction models from each configured service
            var allModels = ExtractionConfigurations
                .Select(extractionConfiguration => extractionConfiguration.GetExtractionModelsForService(aiServices, classId))
                .ToList();

            // Flattens the per-configuration lists in configuration order.
            foreach (var models in allModels)
            {
                extractionModels.AddRange(models);
            }
            // Distinct keeps the first occurrence of each model, judged by ExtractionModel's
            // equality, so a model returned by two entries appears once.
            return extractionModels.Distinct().ToList();
        }

        public double GetConfidenceThreshold()
        {
            if (ClassifierConfiguration == null)
            {
                // 0.8 is used only when the whole classifier section is missing; a present section
                // returns its own value unchanged, even zero.
                return 0.8;
            }
            return ClassifierConfiguration.ClassifierConfidenceThreshold;
        }

        public string GetPagesToProcess()
        {
            // Null when there is no classifier section; otherwise the configured page selection is
            // returned as-is.
            return ClassifierConfiguration?.Pages;
        }

        /// <summary>
        /// Run custom validation rules.
        /// </summary>
        public IEnumerable<ValidationFinding> RunCustomValidation()
        {
            // Keys join service, class ID and model ID with underscores, so the same class-model
            // pair under two different services is allowed.
            var uniqueModelServiceSet = new HashSet<string>();
            var uniqueServiceSet = new HashSet<string>();

            // Findings are produced lazily as the caller enumerates, and each entry is checked for
            // a repeated service before its pipelines are checked.
            foreach (var extractionConfiguration in ExtractionConfigurations)
            {
                // Check for duplicate service
                if (!uniqueServiceSet.Add(extractionConfiguration.Service))
                {
                    // HashSet.Add returns false for every repeat, so a service listed three times
                    // gives two findings.
                    yield return new ValidationFinding(
                        ValidationFindingType.RequiredFieldMissing,
                        "Duplicate Service Configured",
                        $"The Document AI service \"{extractionConfiguration.Service}\" is configured more than once in the extraction configurations. Each service can only be configured once.");
                }

                foreach (var modelPipeline in extractionConfiguration.ExtractionModelPipelines)
                {
                    // Null pipeline entries are skipped rather than checked.
                    if (modelPipeline == null) continue;
                    // A pipeline without a class uses -1 as its ID; for service S, class 7 and
                    // model m the key is S_7_m. Because only the service name identifies the
                    // entry, a pipeline repeated across two entries for the same service is
                    // reported too.
                    var checkString = $"{extractionConfiguration.Service}_{modelPipeline.Class?.ID ?? -1}_{modelPipeline.ExtractionModel}";
                    if (!uniqueModelServiceSet.Add(checkString))
                    {
                        yield return new ValidationFinding(
                            ValidationFindingType.RequiredFieldMissing,
                            "Duplicate Class-Model Combination",
                            $"The combination of class ID \"{modelPipeline.Class?.ID ?? -1}\" and model ID \"{modelPipeline.ExtractionModel}\" " +
                            $"is duplicated in the extraction configurations for service \"{extractionConfiguration.Service}\". Each combination must be unique.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// NameMember makes the editor label each row with its document type.
    /// </summary>
    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(DocumentType)
    )]
    public class DocumentTypeMapping
    {
        /// <summary>
        /// The choices are the document types of the classifier model that the
        /// AzureDocumentIntelligenceService service has selected, as listed by
        /// DocumentAiModelClassifiers.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(DocumentType))]
        [JsonConfEditor(
            Label = "Document type",
            TypeEditor = "options",
            HelpText = "Map document type from the selected classifier model to an M-Files class."
        )]
        [ValueOptionsAttributeExt(typeof(DocumentAiModelClassifiers), "AzureDocumentIntelligenceService")]
        public string DocumentType { get; set; }

        /// <summary>
        /// A row left without a class is accepted here but is dropped by
        /// GetClassifierDocumentTypeMappings.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(Class))]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Class",
            IsRequired = false,
            HelpText = "Object class."
        )]
        public MFIdentifier Class { get; set; }
    }
}
