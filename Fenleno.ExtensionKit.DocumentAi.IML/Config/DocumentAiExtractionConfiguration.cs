/*
 * Stores which Document AI service runs extraction and, for the Azure Document Intelligence
 * service, a list of pipelines that pair an M-Files class with an extraction model ID.
 * GetExtractionModelsForService takes the live service dictionary and a class ID. It turns the
 * stored pipelines into the matching ExtractionModel objects of that service, in pipeline order.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using System;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.DocumentAi.IML.Config.Services;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config
{
  /// <summary>
  /// Service is stored under the name DocumentAiService, so the ShowWhen condition on the pipelines
  /// tests the key 'DocumentAiService' and not the property name.
  /// </summary>
  [DataContract]
  public class DocumentAiExtractionConfiguration
  {

    /// <summary>
    /// The service to use for extraction
    /// </summary>
    [DataMember (Order = 1, Name = "DocumentAiService")]
    [JsonConfEditor(Label = "Document AI service", TypeEditor = "options", HelpText = "Select the Document AI service to use for extraction.")]
    [ValueOptions(typeof(DocumentAiServices))]
    public string? Service { get; set; }

    /// <summary>
    /// The collection of how Document Ai Iml extraction configuration
    /// classes should be extracted for respective service.
    /// </summary>
    public List<DocumentAiImlExtractionConfiguration>? ExtractionModelPipelines
    {
      // Has no DataMember, so it is computed on each read and not serialized. Each call builds a
      // new list, so adding to it leaves the stored pipelines unchanged.
      get
      {
        // Only the Azure key yields pipelines; an unset or any other service gives an empty list,
        // not null.
        switch (Service)
        {
          case "AzureDocumentIntelligenceService":
            return new List<DocumentAiImlExtractionConfiguration>(AzureExtractionModelPipelines);
          default:
            return new List<DocumentAiImlExtractionConfiguration>();
        }
      }
    }

    /// <summary>
    /// Returns an empty list when Service is unset, is not a key in aiServices, or that service has
    /// no models under AiActionType.Extract.
    /// </summary>
    public List<ExtractionModel> GetExtractionModelsForService(Dictionary<string, AiService> aiServices, int classId)
    {
      List<ExtractionModel> extractionModels = new List<ExtractionModel>();

      if (string.IsNullOrEmpty(Service) || !aiServices.TryGetValue(Service, out var service) 
                               || ExtractionModelPipelines == null || !service.Models.TryGetValue(AiActionType.Extract, out var models))
      {
        return extractionModels;
      }

      //Get the extraction configurations configured for the respective service
      foreach (var pipelineExtraction in ExtractionModelPipelines)
      {
        if(string.IsNullOrEmpty(pipelineExtraction.ExtractionModel))
          continue;
        // A pipeline with no class counts as -1, so it matches only when the caller passes classId
        // -1. Example: for classId 5 with pipelines (5, "inv"), (7, "rcpt") and (none, "gen"),
        // only the model with ID "inv" is returned.
        var pipelineClassId = pipelineExtraction.Class?.ID ?? -1;

          var extractionModel = models
            .OfType<ExtractionModel>()
            .FirstOrDefault(t => t.ModelId.Equals(pipelineExtraction.ExtractionModel) && pipelineClassId == classId);
          // A model that two pipelines list for the same class is added only once.
          if (extractionModel != null && !extractionModels.Contains(extractionModel))
          {
            extractionModels.Add(extractionModel);
          }
        }

        return extractionModels;
    }

    /// <summary>
    /// Value containing extraction configurations for how Azure Document AI extraction models should be extracted from the documents.
    /// </summary>
    [DataMember(Order = 2, Name = "ExtractionPipelines")]
    [JsonConfEditor
    (
    Label = "Azure Document Intelligence Extraction pipelines", 
    ChildName = "Azure Document Intelligence Extraction pipeline",
    Hidden = true,
    ShowWhen = ".parent._children{ .key == 'DocumentAiService' && .value == 'AzureDocumentIntelligenceService' }",
    HelpText = "Define mappings between document classes and extraction models. " +
               "Each combination of class and model can only be used once within this extraction configuration.")
    ]
    public List<AzureDocumentAiImlExtractionConfiguration> AzureExtractionModelPipelines { get; set; } = new();
  }
}
