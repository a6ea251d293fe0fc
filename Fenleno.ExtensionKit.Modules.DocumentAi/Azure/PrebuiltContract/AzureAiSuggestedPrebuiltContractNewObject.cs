/*
 * Configures new objects built from the prebuilt-contract model's array results. The administrator
 * picks which array drives creation, and each supported array has its own list of property
 * mappings. SetArrayPropertyKey holds that choice, offered from the model's "__LIST__" options,
 * and the SetArrayProperties getter reads it to return the matching typed list. Both lists are
 * saved with the configuration, but only the one named by the key is used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure.PrebuiltContract
{
    [DataContract]
    [JsonConfEditor(NameMember = "Label")]
    public sealed class AzureAiSuggestedPrebuiltContractNewObject : AiSuggestedNewObject
    {
        /// <summary>
        /// The serialized name and order are set by the attribute, so renaming the C# property does
        /// not change the key in saved configuration.
        /// </summary>
        [DataMember(Order = 5, Name = "NewObjectSetArrayProperty")]
        [ValueOptionsAttributesExt(typeof(AzureAiTermOptions), "AzureDocumentIntelligenceService", "prebuilt-contract", "__LIST__")]
        [JsonConfEditor(Label = "Set property array key", IsRequired = true, TypeEditor = "options", HelpText = "Set properties and files on newly created object(s).")]
        public override string SetArrayPropertyKey { get; set; }

        [DataMember(Order = 6, Name = "NewObjectSetArrayPropertiesParties")]
        [JsonConfEditor(Label = "Set array properties", IsRequired = false, HelpText = "Set properties and files on newly created parties object(s).")]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltContractParties> SetArrayPropertiesParties { get; set; }

        [DataMember(Order = 7, Name = "NewObjectSetArrayPropertiesJurisdictions")]
        [JsonConfEditor(Label = "Set array properties", IsRequired = false, HelpText = "Set properties and files on newly created jurisdictions object(s).")]
        public IEnumerable<AzureAiSuggestedPropertyPrebuiltContractJurisdictions> SetArrayPropertiesJurisdictions { get; set; }

        /// <summary>
        /// For example, "__LIST__Jurisdictions" becomes "Jurisdictions" and returns
        /// SetArrayPropertiesJurisdictions. A null or unknown key gives an empty sequence, but a
        /// matched key whose list was never set returns null.
        /// </summary>
        public override IEnumerable<AiSuggestedProperty> SetArrayProperties
        {
            get
            {
                // A leading "__LIST__" is removed first; the match is then exact and
                // case-sensitive, so "parties" falls to the default case.
                var key = SetArrayPropertyKey != null && SetArrayPropertyKey.StartsWith("__LIST__")
                    ? SetArrayPropertyKey.Substring("__LIST__".Length)
                    : SetArrayPropertyKey;
                switch (key)
                {
                    case "Parties":
                        return SetArrayPropertiesParties;
                    case "Jurisdictions":
                        return SetArrayPropertiesJurisdictions;
                    default:
                        return Enumerable.Empty<AiSuggestedProperty>();
                }
            }
        }
    }
}
