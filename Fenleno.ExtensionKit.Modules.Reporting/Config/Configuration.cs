// The module's configuration root, which ExtendedReportingModule (TriggerBasedModuleHybrid<Configuration, ...>)
// and the application's configuration (Fenleno.ExtensionKit.VAF.Config.Configuration.ExtendedReporting) use.
// Same shape as the other trigger-based modules' configurations, plus the mail server the module reads
// (Config.MailServer) for rules that send reports by e-mail.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Module.Config;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
    [DataContract]
    public class Configuration : TriggerBasedModuleConfig<ExtendedReportingRuleGroup, ExtendedReportingRule, Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings>
    {
        [DataMember(Order = 10, Name = "MailServer")]
        [JsonConfEditor(Label = "Mail server", HelpText = "E-mail server settings. Configure if any rule is sending reports to e-mail.")]
        public OutgoingMailServerConfig MailServer { get; set; } = new OutgoingMailServerConfig();

        [DataMember(Order = 11, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override List<ExtendedReportingRuleGroup> RuleGroups { get => base.RuleGroups; set => base.RuleGroups = value; }
    }
}
