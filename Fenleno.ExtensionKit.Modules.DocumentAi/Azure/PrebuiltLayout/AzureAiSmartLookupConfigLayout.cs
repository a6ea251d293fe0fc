using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltLayout
{
    /// <summary>
    /// Layout variant of a filter condition. It keeps the free-text response field name from the
    /// base class and only removes the prompt description from serialization.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(PropertyDef))]
    public class AzureAiSmartLookupFilterConditionLayout : SmartLookupFilterCondition
    {
        [IgnoreDataMember]
        public override string QueryFieldDescription { get; set; }
    }


    /// <summary>
    /// Layout smart lookup config. The filter list is typed to the layout condition, and order 2 is
    /// fixed for stored vault configs.
    /// </summary>
    [DataContract]
    public class AzureAiSmartLookupConfigLayout : SmartLookupConfig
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
        public List<AzureAiSmartLookupFilterConditionLayout> FilterConditions { get; set; } = new List<AzureAiSmartLookupFilterConditionLayout>();
    }
}
