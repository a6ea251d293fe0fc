/*
 * Holds the module-level settings for extended reporting: one mail server block shared by the
 * rules that send reports by e-mail, and the groups of ExtendedReportingRule items that the
 * generic trigger-based base class manages.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Email;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ExtendedReportingRule, AdvancedModuleSettings>
    {
        #region Configuration properties

        /// <summary>
        /// A new OutgoingMailServerConfig is the default for instances built through the
        /// constructor.
        /// </summary>
        [DataMember(Order = 10, Name = "MailServer")]
        [JsonConfEditor(Label = "Mail server", HelpText = "E-mail server settings. Configure if any rule is sending reports to e-mail.")]
        public OutgoingMailServerConfig MailServer { get; set; } = new OutgoingMailServerConfig();

        /// <summary>
        /// The override only forwards to the base property, so the groups are still stored in the
        /// base class; it exists here to carry this file's serialization name, order and editor
        /// label.
        /// </summary>
        [DataMember(Order = 11, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override System.Collections.Generic.IEnumerable<RuleGroup<ExtendedReportingRule>> RuleGroups
        {
            get
            {
                return base.RuleGroups;
            }
            set
            {
                base.RuleGroups = value;
            }
        }

        #endregion
    }
}
