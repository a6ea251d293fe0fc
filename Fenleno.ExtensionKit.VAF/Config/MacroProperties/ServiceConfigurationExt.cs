/*
 * Both overrides forward get and set straight to the base members, so the values live in
 * ServiceConfiguration and only the serialization keys and editor metadata differ.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    /// <summary>
    /// Re-declares the translation service members only to attach editor labels, help and a Microsoft Translator
    /// default.
    /// </summary>
    [DataContract]
    public class ServiceConfigurationExt : ServiceConfiguration
    {
        /// <summary>
        /// Order 1 puts the service type ahead of the security key in serialized output.
        /// </summary>
        [DataMember(Order = 1, Name = "Type")]
        [JsonConfEditor(Label = "Type", HelpText = "Translation service type.", DefaultValue = ServiceType.MicrosoftTranslator)]
        public override ServiceType Type
        {
            get => base.Type;
            set => base.Type = value;
        }
        /// <summary>
        /// The DataMember name SecurityKey fixes the serialized key; renaming the C# property would
        /// not change it.
        /// </summary>
        [DataMember(Order = 2, Name = "SecurityKey")]
        [JsonConfEditor(Label = "Security Key", HelpText = "Optional security key for translation service.")]
        public override string SecurityKey
        {
            get => base.SecurityKey;
            set => base.SecurityKey = value;
        }
    }
}
