/*
 * Configures one file taken from the read model's output, chosen from the output terms
 * AzureAiTermOptions offers with a "__FILE__" argument.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltInvoice;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltRead
{
    [DataContract]
    [JsonConfEditor(
        NameMember = "Label"
    )]
    public class AzureAiSuggestedFilePrebuiltRead
        : AiSuggestedFile
    {
        /// <summary>
        /// Stored under the data member name "Label", which is also the editor's NameMember, even
        /// though the C# property is Name.
        /// </summary>
        [DataMember(Name = "Label", Order = 1)]
        [TextEditor(
            IsRequired = false,
            Label = "Property name",
            HelpText = "Unique prebuilt property name.",
            TypeEditor = "options"
        )]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", AzureTermOptions.PrebuiltRead, "__FILE__")]
        public override string Name { get; set; }
    }
}
