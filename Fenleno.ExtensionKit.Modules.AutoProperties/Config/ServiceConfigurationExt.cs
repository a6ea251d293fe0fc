/*
 * Re-exposes the service type and security key of the inherited translation service configuration
 * with data-contract and configuration-editor attributes. This gives both a fixed serialized name
 * and order and an editor label and help text, while the values stay in the base class.
 */
namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    using System.Runtime.Serialization;

    using MFiles.VAF.Configuration;

    using Fenleno.VaultTranslate.Framework;

    /// <summary>
    /// Extended translation service configuration.
    /// </summary>
    [DataContract]
    public class ServiceConfigurationExt : ServiceConfiguration
    {
        /// <summary>
        /// Gets translation service type.
        /// </summary>
        [DataMember(Order = 1, Name = "Type"), JsonConfEditor(Label = "Type", HelpText = "Translation service type.", DefaultValue = default(ServiceType))]
        public override ServiceType Type
        {
            get
            {
                // Forwarding to the base property keeps one stored value, so code that holds a
                // plain ServiceConfiguration reads the same type.
                return base.Type;
            }

            set
            {
                base.Type = value;
            }
        }

        /// <summary>
        /// Gets translation service security key, optional.
        /// </summary>
        [DataMember(Order = 2, Name = "SecurityKey"), JsonConfEditor(Label = "Security Key", HelpText = "Optional security key for translation service.")]
        public override string SecurityKey
        {
            get
            {
                return base.SecurityKey;
            }

            set
            {
                // The value is stored as given, with no check here, so a null or empty key passes
                // through to the base class.
                base.SecurityKey = value;
            }
        }
    }
}
