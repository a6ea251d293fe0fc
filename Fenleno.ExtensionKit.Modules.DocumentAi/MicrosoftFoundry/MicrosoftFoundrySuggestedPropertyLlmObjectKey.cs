/*
 * Maps one sub-field of each array element to a property on the matching new object;
 * ArrayToTextBehavior and OverwriteExistingValue are left out of serialization, initialized to
 * Concatenate and true.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.MicrosoftFoundry
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(QueryField))]
    public class MicrosoftFoundrySuggestedPropertyLlmObjectKey : MicrosoftFoundrySuggestedPropertyLlm
    {
        [IgnoreDataMember]
        public override ArrayToTextBehavior ArrayToTextBehavior { get; set; } = ArrayToTextBehavior.Concatenate;
        [IgnoreDataMember]
        public override bool OverwriteExistingValue { get; set; } = true;
    }
}
