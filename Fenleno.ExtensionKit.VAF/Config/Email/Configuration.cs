using MFiles.VAF.Configuration;
using System.Collections.Generic;


using System.Runtime.Serialization;


using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  /// <summary>
  /// E-Mail module configuration.
  /// Represents the root configuration element of the configuration JSON file.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  public class Configuration :
    Fenleno.ExtensionKit.VAF.Config.Notifications.Configuration<
      EmailNotificationRule, AdvancedModuleSettings>
  {
    /// <summary>
    /// Mail server configuration.
    /// </summary>
    [OptionallyRequired]
    [DataMember(Order = 13, Name = "MailServer")]
    [JsonConfEditor(Label = "Mail server")]
    public MailServerConfig MailServer { get; set; }

    // This basically disables the defaults that are included in the base property
    [DataMember(Order = 20, Name = "RuleGroups")]
    [JsonConfEditor(Label = "Rule groups", IsRequired = false, ChildName = "Group")]
    public override IEnumerable<RuleGroup<EmailNotificationRule>> RuleGroups { get; set; } = new List<RuleGroup<EmailNotificationRule>>();
  }

}
