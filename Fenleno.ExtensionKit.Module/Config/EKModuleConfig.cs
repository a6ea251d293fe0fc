/*
 * Defines the shared base for module configuration: an enabled flag, a configuration mode and a
 * settings object of type A, each a virtual pass-through to a private field. Properties are
 * serialized as data members in their stated order. The advanced settings come last (Order 9999)
 * and are shown in the editor only when ConfigurationMode is Advanced.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Module.Config
{
    /// <summary>
    /// Abstract class acting as a blueprint for all other module configuration classes that inherit from it 
    /// </summary> 
    [DataContract]
    public abstract class EKModuleConfig<A> where A : AdvancedModuleSettings, new()
    {
        private bool _enabled;
        private ConfigurationMode _configurationMode;
        /// <summary>
        /// Built with new A(), which the new() constraint permits, so AdvancedSettings is non-null
        /// on a constructed instance until a setter assigns null.
        /// </summary>
        private A _advancedSettings = new A();

        /// <summary>
        /// Enabled
        /// </summary>
        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = false)]
        public virtual bool Enabled { get => _enabled; set => _enabled = value; }

        /// <summary>
        /// Configuration mode
        /// </summary>
        [DataMember(Order = 1, Name = "ConfigurationMode")]
        [JsonConfEditor(Label = "Configuration mode", IsRequired = false, DefaultValue = ConfigurationMode.Simple, HelpText = "Display basic or advanced configuration options for module.")]
        public virtual ConfigurationMode ConfigurationMode { get => _configurationMode; set => _configurationMode = value; }

        /// <summary>
        /// Advanced settings
        /// </summary>
        [DataMember(Order = 9999, Name = "AdvancedSettings")]
        [JsonConfEditor(Label = "Advanced settings", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual A AdvancedSettings { get => _advancedSettings; set => _advancedSettings = value; }
    }
}
