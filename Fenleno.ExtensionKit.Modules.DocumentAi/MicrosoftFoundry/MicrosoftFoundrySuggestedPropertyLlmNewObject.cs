/*
 * Reuses the model-field mapping for a single new object, but removes OverwriteExistingValue from
 * the serialized contract, leaving it initialized to true.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(QueryField))]
    public class MicrosoftFoundrySuggestedPropertyLlmNewObject : MicrosoftFoundrySuggestedPropertyLlm
    {
        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
