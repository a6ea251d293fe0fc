/*
 * Defines the advanced-templates module's configuration as a list of AdvancedTemplateRule entries
 * plus an advanced-settings block, both serialized as data-contract members.
 */
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.AdvancedTemplates.Config
{
    [DataContract]
    public class Configuration : EKModuleConfig
    {
        /// <summary>
        /// Starts as an empty list, so an instance built in code has no rules rather than null; the
        /// setter can still replace it with anything, including null.
        /// </summary>
        private IEnumerable<AdvancedTemplateRule> _rules = new List<AdvancedTemplateRule>();

        [DataMember(
            Order = 10,
            Name = "Rules"
        )]
        [JsonConfEditor(
            IsRequired = false
        )]
        public IEnumerable<AdvancedTemplateRule> Rules
        {
            get => _rules;
            set => _rules = value;
        }
        
        private AdvancedSettings _advancedSettings = new AdvancedSettings();

        /// <summary>
        /// Order 99999 places this member after Rules. The editor hides it and ties its display to
        /// a sibling ConfigurationMode entry set to Advanced.
        /// </summary>
        [DataMember(
            Name = "AdvancedSettings",
            Order = 99999
        )]
        [JsonConfEditor(
            Label = "Advanced settings",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
        )]
        public AdvancedSettings AdvancedSettings
        {
            get => _advancedSettings;
            set => _advancedSettings = value;
        }
    }
}
