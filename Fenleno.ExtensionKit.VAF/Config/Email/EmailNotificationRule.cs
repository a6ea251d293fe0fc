using System.Runtime.Serialization;



using MFiles.VAF.Configuration;

using Fenleno.ExtensionKit.VAF.Config.Notifications;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  /// <summary>
  /// E-Mail notification rule.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  [MFiles.VAF.Configuration.JsonConfEditor(NameMember = "Name")]
  public class EmailNotificationRule :
    NotificationRule<EmailNotification>
  {
    /// <summary>
    /// E-mail to send.
    /// </summary>
    [DataMember(Order = 100, Name = "E-mail")]
    [JsonConfEditor(IsRequired = true, HelpText = "E-mail to send.")]
    public override EmailNotification Notification { get; set; }

    /// <summary>
    /// Whether delivery/read receipts are requested.
    /// </summary>
    [DataMember(Order = 101, Name = "RequestDeliveryNotification")]
    [JsonConfEditor(Label = "Delivery notifications", DefaultValue = false, IsRequired = false, HelpText = "Request delivery notifications for sent e-mails.")]
    public bool RequestDeliveryNotification { get; set; } = false;

    /// <summary>
    /// Settings for the delivery/read receipts.
    /// </summary>
    [DataMember(Order = 102, Name = "DeliveryNotificationSettings")]
    [JsonConfEditor(Label = "Delivery notifications settings", IsRequired = false,
      Hidden = true, ShowWhen = ".parent._children{.key == 'RequestDeliveryNotification' && .value == true }", HelpText = "E-mail delivery notification settings.")]
    public DeliveryNotificationSettings DeliveryNotificationSettings { get; set; }

  }

}
