/*
 * Abstract base for module configuration that gives every module an on/off switch, off by default,
 * and a display mode that defaults to Simple.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public abstract class EKModuleConfig
    {
        private bool _Enabled = false;
        /// <summary>
        /// Both members share Order 0, so the data contract serializer orders them by name.
        /// </summary>
        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = false)]
        public virtual bool Enabled { get => _Enabled; set => _Enabled = value; }

        private ConfigurationMode _ConfigurationMode = ConfigurationMode.Simple;
        [DataMember(Order = 0, Name = "ConfigurationMode")]
        [JsonConfEditor(Label = "Configuration mode", IsRequired = false, DefaultValue = ConfigurationMode.Simple,
            HelpText = "Display basic or advanced configuration options for module.")]
        public ConfigurationMode ConfigurationMode { get => _ConfigurationMode; set => _ConfigurationMode = value; }
    }
}
