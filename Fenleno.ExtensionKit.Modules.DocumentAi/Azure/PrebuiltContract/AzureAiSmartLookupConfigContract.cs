using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltContract
{
    /// <summary>
    /// Contract variant of a filter condition. It offers response field names from the
    /// prebuilt-contract model and drops the prompt description.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(PropertyDef))]
    public class AzureAiSmartLookupFilterConditionContract : SmartLookupFilterCondition
    {
        /// <summary>
        /// Must keep Order 3 to match the base ResponseFieldName slot in stored configs.
        /// </summary>
        [DataMember(Order = 3)]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-contract")]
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
        /// Not serialized for contract conditions. Any stored value is ignored and lost on the next
        /// save.
        /// </summary>
        [IgnoreDataMember]
        public override string QueryFieldDescription { get; set; }

    }


    /// <summary>
    /// Contract smart lookup config. The filter list uses the contract condition type, and order 2
    /// must stay unchanged for stored vault configs.
    /// </summary>
    [DataContract]
    public class AzureAiSmartLookupConfigContract : SmartLookupConfig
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
        public List<AzureAiSmartLookupFilterConditionContract> FilterConditions { get; set; } = new List<AzureAiSmartLookupFilterConditionContract>();


    }
}
