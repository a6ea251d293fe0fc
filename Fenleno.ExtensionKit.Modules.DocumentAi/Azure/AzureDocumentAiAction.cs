/*
 * Defines the configuration of an Azure document AI action as edited in the M-Files admin
 * configuration editor and persisted through data contract serialization. The editor first asks
 * for an action type and, for Extract, an extraction model. Each prebuilt model then has its own
 * serialized lists of property mappings and new-object definitions, shown only while that model is
 * selected. The derived, non-serialized members inherited from DocumentAiAction switch on
 * AiExtractionModel to expose only the active model's lists. The rest of the module can therefore
 * read SetProperties, CreateNewObject, SetFiles and InputTerms without knowing which prebuilt
 * model is configured.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltContract;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltLayout;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltRead;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltReceipt;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure
{
    [DataContract]
    public class AzureDocumentAiAction : DocumentAiAction
    {
        #region Properties Standard

        /// <summary>
        /// The options come from DocumentAiServiceActionTypes for the Azure service. The value
        /// chosen here drives the ShowWhen and HideWhen rules of the members below, which compare
        /// it with 'Classify' and 'Extract'.
        /// </summary>
        [DataMember(Name = "AzureAiActionType", Order = 1), JsonConfEditor(
            IsRequired = true,
            Label = "Action type",
            HelpText = "The type of AI action to perform.",
            DefaultValue = "Extract",
            TypeEditor = "options"),
            ValueOptionsAttributeExt(typeof(DocumentAiServiceActionTypes), "AzureDocumentIntelligenceService")]
        public override string AiActionType { get; set; } = "Extract";

        /// <summary>
        /// Visible only while the action type is 'Classify'. Its choices come from
        /// DocumentAiServiceClassifiers for the Azure service.
        /// </summary>
        [DataMember(Name = "AzureAiClassifier", Order = 2), JsonConfEditor(
            IsRequired = false,
            Label = "Classifier model",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'AzureAiActionType' && .value == 'Classify' }",
            TypeEditor = "options"),
            ValueOptionsAttributeExt(typeof(DocumentAiServiceClassifiers), "AzureDocumentIntelligenceService")]
        public override string AiClassifier { get; set; }

        /// <summary>
        /// Visible only for 'Extract'. The value must equal one of the AzureTermOptions constants
        /// for the switches in SetProperties, CreateNewObject and SetFiles to pick a list, and any
        /// other value leaves all three empty. It defaults to the read model, which exposes only
        /// file settings.
        /// </summary>
        [DataMember(Name = "AzureAiExtractionModel", Order = 2), JsonConfEditor(
            IsRequired = false,
            DefaultValue = AzureTermOptions.PrebuiltRead,
            Label = "Extraction model",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'AzureAiActionType' && .value == 'Extract' }",
            TypeEditor = "options"),
            ValueOptionsAttributeExt(typeof(DocumentAiServiceExtractionModels), "AzureDocumentIntelligenceService")]
        public override string AiExtractionModel { get; set; } = AzureTermOptions.PrebuiltRead;

        #region Actions

        /// <summary>
        /// Hidden whenever the model is anything other than 'prebuilt-read' or the action type is
        /// 'Classify', the inverse of the ShowWhen style used for the other lists. SetFiles returns
        /// this list only for the read model.
        /// </summary>
        [DataMember(Name = "SetFiles", Order = 10), JsonConfEditor(
            Label = "Set file(s) from prebuilt-read",
            Hidden = false,
            HideWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value != 'prebuilt-read' } || ._children{.key == 'AzureAiActionType' && .value == 'Classify' }}",
            HelpText = "Set files from prebuilt-read model responses.")]
        public IEnumerable<AzureAiSuggestedFilePrebuiltRead> AzurePrebuiltSetFiles { get; set; } = new List<AzureAiSuggestedFilePrebuiltRead>();

        /// <summary>
        /// Each prebuilt model has a property list at order 10 and a new-object list at order 11,
        /// all serialized independently. Switching the model keeps the other models' lists in the
        /// stored configuration, but the derived members no longer read them. Layout mappings can
        /// be input terms, which InputTerms collects.
        /// </summary>
        [DataMember(Name = "SetPropertiesPrebuiltLayout", Order = 10), JsonConfEditor(
        Label = "Set properties prebuilt-layout",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-layout' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Set properties from prebuilt-layout model.")]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltLayout> AzurePrebuiltLayoutSetProperties { get; set; } = new List<AzureAiSuggestedPropertyPrebuiltLayout>();

        /// <summary>
        /// The layout and receipt models use the generic AiSuggestedNewObject, while invoice and
        /// contract use model-specific subclasses with their own array property lists.
        /// </summary>
        [DataMember(Name = "NewObjectPrebuiltLayout", Order = 11), JsonConfEditor(
        Label = "Create object(s) from prebuilt-layout",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-layout' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Create object(s) from prebuilt-layout model.")]
        public IEnumerable<AiSuggestedNewObject> AzurePrebuiltLayoutNewObject { get; set; } = new List<AiSuggestedNewObject>();

        [DataMember(Name = "SetPropertiesPrebuiltInvoice", Order = 10), JsonConfEditor(
        Label = "Set properties prebuilt-invoice",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-invoice' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Set properties from prebuilt-invoice model.")]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltInvoice> AzurePrebuiltInvoiceSetProperties { get; set; } = new List<AzureAiSuggestedPropertyPrebuiltInvoice>();

        /// <summary>
        /// Uses the invoice-specific new-object type, whose array property key selects between the
        /// payment details, tax details, installment and item lists.
        /// </summary>
        [DataMember(Name = "NewObjectPrebuiltInvoice", Order = 11), JsonConfEditor(
        Label = "Create object(s) from prebuilt-invoice",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-invoice' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Create object(s) from prebuilt-invoice model.")]
        public IEnumerable<AzureAiSuggestedPrebuiltInvoiceNewObject> AzurePrebuiltInvoiceNewObject { get; set; } = new List<AzureAiSuggestedPrebuiltInvoiceNewObject>();

        [DataMember(Name = "SetPropertiesPrebuiltReceipt", Order = 10), JsonConfEditor(
        Label = "Set properties prebuilt-receipt",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-receipt' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Set properties from prebuilt-receipt model.")]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltReceipt> AzurePrebuiltReceiptSetProperties { get; set; } = new List<AzureAiSuggestedPropertyPrebuiltReceipt>();

        [DataMember(Name = "NewObjectPrebuiltReceipt", Order = 11), JsonConfEditor(
        Label = "Create object(s) from prebuilt-receipt",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-receipt' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Create object(s) from prebuilt-receipt model.")]
        public IEnumerable<AiSuggestedNewObject> AzurePrebuiltReceiptNewObject { get; set; } = new List<AiSuggestedNewObject>();

        [DataMember(Name = "SetPropertiesPrebuiltContract", Order = 10), JsonConfEditor(
        Label = "Set properties prebuilt-contract",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-contract' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Set properties from prebuilt-contract model.")]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltContract> AzurePrebuiltContractSetProperties { get; set; } = new List<AzureAiSuggestedPropertyPrebuiltContract>();

        [DataMember(Name = "NewObjectPrebuiltContract", Order = 11), JsonConfEditor(
        Label = "Create object(s) from prebuilt-contract",
        Hidden = true,
        ShowWhen = ".parent{._children{.key == 'AzureAiExtractionModel' && .value == 'prebuilt-contract' } && ._children{.key == 'AzureAiActionType' && .value != 'Classify' }}",
        HelpText = "Create object(s) from prebuilt-contract model.")]
        public IEnumerable<AzureAiSuggestedPrebuiltContractNewObject> AzurePrebuiltContractNewObject { get; set; } = new List<AzureAiSuggestedPrebuiltContractNewObject>();

        #endregion

        #endregion

        #region Service speciifc properties

        /// <summary>
        /// Excluded from serialization, so it stays the empty text unless code sets it.
        /// </summary>
        [IgnoreDataMember]
        public override EkPlaceholderText AiExtractionSystemInstructions { get; set; } = "";

        /// <summary>
        /// Likewise excluded from serialization and empty for the classifier.
        /// </summary>
        [IgnoreDataMember]
        public override EkPlaceholderText AiClassifierSystemInstructions { get; set; } = "";

        #region Derived properties

        /// <summary>
        /// Built from the active model's mappings: each mapping reporting IsInputTerm becomes an
        /// AiInputTerm named by its PropertyName. Invoice mappings never qualify and the read model
        /// has no mappings, so both yield an empty sequence. A layout mapping qualifies only with
        /// SetFromModel and the FromInputTerms source. The null-conditional guards against a null
        /// list.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<AiInputTerm> InputTerms => this.SetProperties
                ?.Where(t => t.IsInputTerm).Select(t => new AiInputTerm(t.PropertyName));

        /// <summary>
        /// Getter-only and always empty, so no classification examples come from this
        /// configuration.
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<AiClassifyExampleConfig> AiClassifyExamples { get; } = new List<AiClassifyExampleConfig>();

        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedProperty> SetProperties 
        {
            get
            {
                // Matches the exact model constant: the invoice constant returns the invoice list,
                // while the read model or an unknown id falls to the empty default.
                switch (AiExtractionModel)
                {
                    case AzureTermOptions.PrebuiltInvoice:
                        return AzurePrebuiltInvoiceSetProperties;
                    case AzureTermOptions.PrebuiltReceipt:
                        return AzurePrebuiltReceiptSetProperties;
                    case AzureTermOptions.PrebuiltLayout:
                        return AzurePrebuiltLayoutSetProperties;
                    case AzureTermOptions.PrebuiltContract:
                        return AzurePrebuiltContractSetProperties;
                    default:
                        return Enumerable.Empty<AiSuggestedProperty>();
                }
            }
        }

        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedNewObject> CreateNewObject
        {
            get
            {
                // Uses the same dispatch as SetProperties and returns the new-object list of the
                // active model. The read model gets none.
                switch (AiExtractionModel)
                {
                    case AzureTermOptions.PrebuiltInvoice:
                        return AzurePrebuiltInvoiceNewObject;
                    case AzureTermOptions.PrebuiltReceipt:
                        return AzurePrebuiltReceiptNewObject;
                    case AzureTermOptions.PrebuiltLayout:
                        return AzurePrebuiltLayoutNewObject;
                    case AzureTermOptions.PrebuiltContract:
                        return AzurePrebuiltContractNewObject;
                    default:
                        return Enumerable.Empty<AiSuggestedNewObject>();
                }
            }
        }

        /// <summary>
        /// Files to set
        /// </summary>
        [IgnoreDataMember]
        public override IEnumerable<AiSuggestedFile> SetFiles
        {
            get
            {
                // Only the read model carries file settings. Every other model, including a null
                // one, gets an empty sequence.
                if (AiExtractionModel == AzureTermOptions.PrebuiltRead)
                {
                    return AzurePrebuiltSetFiles;
                }
                return Enumerable.Empty<AiSuggestedFile>();
            }
        }
        #endregion

        #endregion
    }
}
