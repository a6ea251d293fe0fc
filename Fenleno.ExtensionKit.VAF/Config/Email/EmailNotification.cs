using MFiles.VAF.Configuration;


using System.Linq;

using System.Runtime.Serialization;



using Fenleno.ExtensionKit.VAF.Config.Common;

using Fenleno.ExtensionKit.VAF.Config.Notifications;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  /// <summary>
  /// E-mail notification.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  public class EmailNotification : EmailMessage
  {
    /// <summary>
    /// Whether to expand dynamic expressions in subject, body and recipients' addresses from trigger source or from vault search.
    /// </summary>
    [DataMember(Order = 0, Name = "ValueFrom")]
    [JsonConfEditor(Label = "Values from", IsRequired = false, DefaultValue = ValueFrom.Source,
      HelpText = "Whether to expand dynamic expressions in subject, body and recipients' addresses from trigger source or from vault search.")]
    public ValueFrom ValueFrom { get; set; }
  }

}
