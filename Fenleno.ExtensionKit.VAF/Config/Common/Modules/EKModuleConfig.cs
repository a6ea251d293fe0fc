using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Modules
{
    /// <summary>
    /// Describes basic and advanced configuration for extension kit module.
    /// </summary>
    [DataContract]
    public abstract class EKModuleConfig<A>
        where A : AdvancedModuleSettings, new()
    {
        /// <summary>
        /// Whether module is enabled
        /// </summary>
        [DataMember(Order = 0, Name = "Enabled"), JsonConfEditor(DefaultValue = false)]
        virtual public bool Enabled { get; set; }
        /// <summary>
        /// Whether advanced or basic options should be displayed.
        /// </summary>
        [DataMember(Order = 1, Name = "ConfigurationMode"), JsonConfEditor(Label = "Configuration mode", IsRequired = false, DefaultValue = ConfigurationMode.Simple, HelpText = "Display basic or advanced configuration options for module.")]
        virtual public ConfigurationMode ConfigurationMode { get; set; }
        /// <summary>
        /// Order 9999 places it last. The new() constraint allows a default instance, so code can
        /// read settings without a null check unless the JSON sets it to null.
        /// </summary>
        [DataMember(Order = 9999, Name = "AdvancedSettings"), JsonConfEditor(Label = "Advanced settings", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        virtual public A AdvancedSettings { get; set; } = new A();
    }
}
