using MFiles.VAF.Configuration;

using System.Runtime.Serialization;



namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  /// <summary>
  /// Advanced module settings.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  public class AdvancedModuleSettings : ExtensionKit.VAF.Config.Common.AdvancedModuleSettings
  {
    /// <summary>
    /// Time frequency (in minutes) for periodic check of e-mail digests to create and e-mails to send.
    /// </summary>
    [DataMember(Order = 11, Name = "PeriodCheckMinuteFrequency")]
    [JsonConfIntegerEditor(DefaultValue = 2, Label = "Periodic check frequency (in minutes)", HelpText = "Time frequency (in minutes) for periodic check of e-mail digests to create and e-mails to send. \nApplication restart is required in order for changes to this property to take effect.")]
    public int PeriodicCheckInMinutes { get; set; } = 2;
  }

}
