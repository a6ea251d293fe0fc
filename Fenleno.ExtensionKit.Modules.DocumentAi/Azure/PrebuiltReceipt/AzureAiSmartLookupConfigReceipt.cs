using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltReceipt
{
    /// <summary>
    /// Receipt variant of a filter condition. It offers response field names from the
    /// prebuilt-receipt model as options and drops the prompt description from serialization.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(PropertyDef))]
    public class AzureAiSmartLookupFilterConditionReceipt : SmartLookupFilterCondition
    {
        /// <summary>
        /// Must keep Order 3, the same slot as the base member, so configs stored through either
        /// type read the same field.
        /// </summary>
        [DataMember(Order = 3)]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-receipt")]
        [TextEditor(
            Label = "Response field name",
            HelpText = "Name of the extracted AI response field whose value will be used as the filter value.",
            IsRequired = false,
            Hidden = true,
            TypeEditor = JsonEditorTypeEditors.Options,
            ShowWhen = ".parent._children{ .key == 'IsFromResponse' && .value == true }"
        )]
        public override string ResponseFieldName { get; set; }

        /// <summary>
        /// Excluded from serialization, so any stored QueryFieldDescription is ignored for this
        /// model and is not written back.
        /// </summary>
        [IgnoreDataMember]
        public override string QueryFieldDescription { get; set; }

    }


    /// <summary>
    /// Receipt smart lookup config. The filter list is typed to the receipt condition so the editor
    /// offers receipt field names. Order 2 and the shape must match the other variants for stored
    /// configs to stay readable.
    /// </summary>
    [DataContract]
    public class AzureAiSmartLookupConfigReceipt : SmartLookupConfig
    {
        // Important: the FilterConditions is really fragile, any change (metadata and order) there will break 
        // the API integrity if any config exists in Vault . There are MFiles.VAF.ReadConfigAsAssembler functions to handle this
        // but only for json web config and not for configs stored inside vault elements.
        [DataMember(Order = 2)]
        [JsonConfEditor(Label = "Filter conditions",
        HelpText = "Additional search conditions used to narrow down Object Type candidates before fuzzy matching. \n" +
            "If configured, only objects matching these conditions are considered as candidates. \n" +
            "If not configured, all objects of the configured type are evaluated. \n" +
            "Applies to Object Type lookups only.",
        Hidden = true,
        ShowWhen = ".parent.parent._children{ .key == 'ResultType' && .value == 'ObjectLookup' }")]
        public List<AzureAiSmartLookupFilterConditionReceipt> FilterConditions { get; set; } = new List<AzureAiSmartLookupFilterConditionReceipt>();
    }
}
