/*
 * Configures one Microsoft Foundry document AI action, which AiActionType sets to either extract
 * field values into properties and new objects or classify a document from labelled examples. The
 * editor shows or hides each setting by matching the serialized key MicrosoftFoundryActionType.
 * That key is the DataMember name on AiActionType, so the name and the ShowWhen strings must stay
 * in step. The extraction lists feed InputTerms, which collects the query fields the model is
 * asked for, and also back the base-typed views SetProperties, CreateNewObject and SetFiles.
 * RunCustomValidation checks the classify setup and yields warnings when one class has too many
 * examples.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry
{
    [DataContract]
    public class MicrosoftFoundryAiAction : DocumentAiAction
    {
        /// <summary>
        /// The option values come from DocumentAiServiceActionTypes for MicrosoftFoundryService;
        /// RunCustomValidation acts only when this holds exactly the string Classify.
        /// </summary>
        [JsonConfEditor(IsRequired = true,
            Label = "Action type",
            DefaultValue = "Extract",
            HelpText =
                "The type of AI action to perform.\n Extract: the model reads a document and returns specific field values (e.g. invoice number, date). \nClassify: the model reads a document and assigns it to one of the predefined classes that you provide in examples.",
            TypeEditor = "options")]
        [DataMember(Order = 1, Name = "MicrosoftFoundryActionType")]
        [ValueOptionsAttributeExt(typeof(DocumentAiServiceActionTypes), "MicrosoftFoundryService")]
        public override string AiActionType { get; set; } = "Extract";

        /// <summary>
        /// Hidden by default and revealed only when the sibling keyed MicrosoftFoundryActionType
        /// holds Extract; its options are filled from DocumentAiServiceExtractionModels.
        /// </summary>
        [JsonConfEditor(IsRequired = false, 
            Hidden = true, 
            ShowWhen = ".parent._children{.key == 'MicrosoftFoundryActionType' && .value == 'Extract' }", 
            HelpText = "Deployed model to use for extraction. \nModels are populated from your Azure AI Foundry project deployments. \nIf the list is empty: \n- verify that you have deployed models in your Azure AI Foundry project \n- confirm that your Extension Kit license is valid \n- try restarting the M-Files Admin configuration",
            Label = "Extraction model", TypeEditor = "options")]
        [DataMember(Order = 2, Name = "MicrosoftFoundryExtractionModel")]
        [ValueOptionsAttributeExt(typeof(DocumentAiServiceExtractionModels), "MicrosoftFoundryService")]
        public override string? AiExtractionModel { get; set; }

        /// <summary>
        /// The editor DefaultValue and the initializer carry the same text, so objects made in code
        /// and entries created in the editor start alike only while both are changed together.
        /// </summary>
        [JsonConfEditor(IsRequired = false, 
            Hidden = true, 
            ShowWhen = ".parent._children{.key == 'MicrosoftFoundryActionType' && .value == 'Extract' }", 
            Label = "Extraction model system instructions",
            DefaultValue = "You are a document analysis assistant that extracts metadata from documents. You must respond ONLY with valid JSON. Do not include any explanatory text before or after the JSON.",
            HelpText = "System-level instructions sent to the model before the document. Use this to set the model's role, language expectations, or output constraints. The default works well in most cases.")]
        [DataMember(Order = 4, Name = "ExtractSystemInstructions")]
        public override EkPlaceholderText? AiExtractionSystemInstructions { get; set; } = "You are a document analysis assistant that extracts metadata from documents. You must respond ONLY with valid JSON. Do not include any explanatory text before or after the JSON.";

        /// <summary>
        /// Shown only when the action type is Classify; options come from
        /// DocumentAiServiceClassifiers.
        /// </summary>
        [JsonConfEditor(IsRequired = false, 
            Hidden = true, 
            ShowWhen = ".parent._children{.key == 'MicrosoftFoundryActionType' && .value == 'Classify' }",
            Label = "Classifier model", TypeEditor = "options",
            HelpText =
                "Deployed model to use for classification. Models are populated from your Azure AI Foundry project deployments. \nIf the list is empty: \n- verify that you have deployed models in your Azure AI Foundry project \n- confirm that your Extension Kit license is valid \n- try restarting the M-Files Admin configuration")]
        [DataMember(Order = 2, Name = "MicrosoftFoundryClassifier")]
        [ValueOptionsAttributeExt(typeof(DocumentAiServiceClassifiers), "MicrosoftFoundryService")]
        public override string? AiClassifier { get; set; }

        /// <summary>
        /// As with the extraction instructions, the editor default and the initializer hold the
        /// same text and should change together.
        /// </summary>
        [JsonConfEditor(IsRequired = false, 
            Hidden = true, 
            ShowWhen = ".parent._children{.key == 'MicrosoftFoundryActionType' && .value == 'Classify' }",
            Label = "Classifier system instructions",
            DefaultValue = "You are a document classification assistant. Classify documents using ONLY the labels provided in the examples. Do NOT invent, rename or create new labels.",
            HelpText = "Instructions that give the AI model additional context or constraints for classification. Leave as default unless you need to customize classification behaviour.")]
        [DataMember(Order = 4, Name = "ClassifySystemInstructions")]
        public override EkPlaceholderText? AiClassifierSystemInstructions { get; set; } = "You are a document classification assistant. Classify documents using ONLY the labels provided in the examples. Do NOT invent, rename or create new labels.";

        /// <summary>
        /// Get-only and starting as an empty list; RunCustomValidation counts its entries per
        /// ExampleClass and warns above MaxExamplesPerClass.
        /// </summary>
        [JsonConfEditor(Label = "Classify examples",
            Hidden = true,
            ChildName = "Classify example",
            ShowWhen = ".parent{._children{.key == 'MicrosoftFoundryActionType' && .value == 'Classify' }}",
            HelpText =
                "Examples tell the model what documents of specific classes look like. \nHow it works: every time a document is classified, the content of each example is extracted and included in the prompt sent to the model — alongside the class label it represents. The model uses this context to decide which label best fits the incoming document. \nKeep examples small and focused: because example text is sent with every classification request, adding many or large examples increases prompt size, latency, and API cost. Aim for 1–2 short, representative documents per class. Use the 'Pages' setting on each example to include only the most identifying pages. \nRequirements: \n- Add at least one example per class label you want the model to assign. \n- The class label comes from the 'Example class' field on each example entry. \n- If no examples are provided, classification is skipped entirely.")]
        [DataMember(Order = 2, Name = "ClassifyExamples")]
        public override IEnumerable<AiClassifyExampleConfig> AiClassifyExamples { get; } = new List<AiClassifyExampleConfig>();

        /// <summary>
        /// Used only as a warning threshold: a fourth example for the same class produces a
        /// finding, but nothing is removed or rejected.
        /// </summary>
        private const int MaxExamplesPerClass = 3;

        /// <summary>
        /// Shown for any action type other than Classify; entries whose SetFromModel is on
        /// contribute their QueryField to InputTerms, and the same list is exposed as
        /// SetProperties.
        /// </summary>
        [JsonConfEditor(Label = "Set properties", Hidden = true,
            ShowWhen = ".parent{._children{.key == 'MicrosoftFoundryActionType' && .value != 'Classify' }}",
            HelpText = "Map fields extracted by the model to M-Files properties on the object.")]
        [DataMember(Order = 10, Name = "SetPropertiesLlmModel")]
        public IEnumerable<MicrosoftFoundrySuggestedPropertyLlm>? MicrosoftFoundryLlmSetProperties { get; set; } =
            new List<MicrosoftFoundrySuggestedPropertyLlm>();


        /// <summary>
        /// Each new-object entry supplies its own terms through InputTermsCache, which InputTerms
        /// flattens; the list is exposed unchanged as CreateNewObject.
        /// </summary>
        [JsonConfEditor(Label = "Create object(s)", Hidden = true,
            ShowWhen = ".parent{._children{.key == 'MicrosoftFoundryActionType' && .value != 'Classify' }}",
            HelpText = "Create new M-Files objects and populate their properties with values extracted by the model.")]
        [DataMember(Order = 11, Name = "NewObjectsLlmModel")]
        public IEnumerable<MicrosoftFoundrySuggestedNewObject>? MicrosoftFoundrySuggestedNewObjects { get; set; } =
            new List<MicrosoftFoundrySuggestedNewObject>();

        /// <summary>
        /// The editor limits this to 0 through 1; the help text states the Foundry classifier
        /// reports 1.0, which is above the default of 0.8.
        /// </summary>
        [DataMember(Order = 20)]
        [JsonConfFloatEditor(Label = "Confidence threshold",
            HelpText = "Minimum confidence required to apply the classification result. If the model's confidence is below this value, the class will not be set. \nNote: LLM-based classifiers (Microsoft Foundry) always return a confidence of 1.0, so this threshold has no effect and can be left at the default.",
            Min = 0d, Max = 1d, DefaultValue = 0.8,
            ShowWhen = ".parent._children{.key == 'MicrosoftFoundryActionType' && .value == 'Classify' }")]
        public override double ClassifierConfidenceThreshold { get; set; } = 0.8;

        /// <summary>
        /// Rebuilt as a new list on every read: first the set-properties entries whose IsInputTerm
        /// is true, each turned into QueryField plus its description, then every term from each new
        /// object's InputTermsCache in list order. A null list adds nothing, and duplicates are
        /// kept, so two entries for InvoiceNumber give two terms.
        /// </summary>
        [IgnoreDataMember]
        
        public override IEnumerable<AiInputTerm> InputTerms
        {
            get
            {
                var result = new List<AiInputTerm>();
                result.AddRange(MicrosoftFoundryLlmSetProperties?
                    .Where(t => t.IsInputTerm)
                    .Select(t => new AiInputTerm(t.QueryField, t.QueryFieldAdditionalDescription))
                            ?? []);
                result.AddRange(MicrosoftFoundrySuggestedNewObjects?.SelectMany(t => t.InputTermsCache)
                            ?? []);
                return result;
            }
        }
        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedProperty>? SetProperties => MicrosoftFoundryLlmSetProperties;
        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedNewObject> CreateNewObject => MicrosoftFoundrySuggestedNewObjects;
        /// <summary>
        /// Foundry actions set no files; this is an empty sequence rather than null.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedFile>? SetFiles => Enumerable.Empty<AiSuggestedFile>();
        /// <summary>
        /// Iterator method: nothing runs until the caller enumerates it, and each enumeration
        /// recomputes the grouping. Findings are warnings only, one for each class label with more
        /// than MaxExamplesPerClass examples.
        /// </summary>
        public IEnumerable<ValidationFinding> RunCustomValidation()
        {
            // The comparison is exact and case-sensitive, so extraction actions and any other
            // value produce no findings.
            if (this.AiActionType != "Classify") yield break;
            var exampleList = AiClassifyExamples;
            // A null list yields nothing, and further on, null entries and entries without an
            // ExampleClass are left out of the count, so they never raise a warning.
            if (exampleList == null) yield break;

            // Count examples per class based on the class label.
            // Prefer the value list item alias, fall back to ID when the alias is missing.
            var classCounts = exampleList
                .Where(e => e?.ExampleClass != null)
                .GroupBy(e => string.IsNullOrEmpty(e.ExampleClass.Alias)
                    ? e.ExampleClass.ID.ToString()
                    : e.ExampleClass.Alias)
                .Where(g => g.Count() > MaxExamplesPerClass);

            // Example: four examples whose ExampleClass alias is Invoice form one group of 4,
            // which is above the limit of 3 and yields "Class 'Invoice' has 4 example documents";
            // an entry with an empty alias and ID 12 is grouped under the key 12.
            foreach (var group in classCounts)
            {
                yield return new ValidationFinding(
                    ValidationFindingType.Warning,
                    "Too many examples for class",
                    $"Class '{group.Key}' has {group.Count()} example documents. " +
                             $"Sending more than {MaxExamplesPerClass} examples per class increases prompt size and may reduce performance. " +
                             "Consider keeping only the most representative example(s).");
            }
        }
    }
}
