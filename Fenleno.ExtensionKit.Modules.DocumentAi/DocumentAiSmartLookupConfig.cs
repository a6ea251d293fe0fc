using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.TypedValueIntegrations;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config
{
    /// <summary>
    /// Serialized settings for a Document AI smart lookup, adding candidate filter conditions at
    /// data-member order 2 to the base lookup config. Existing comments warn that stored vault
    /// configs depend on this member's metadata and order, so renaming, retyping or reordering it
    /// breaks configs already saved.
    /// </summary>
    [DataContract]
    public class DocumentAiSmartLookupConfig : SmartLookupConfig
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
        public List<SmartLookupFilterCondition> FilterConditions { get; set; } = new List<SmartLookupFilterCondition>();

    }
}
