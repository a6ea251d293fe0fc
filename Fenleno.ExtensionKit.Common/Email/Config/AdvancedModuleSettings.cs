/*
 * Adds a periodic check interval, in minutes, to the common advanced module settings, stored under
 * its own configuration key.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    [DataContract]
    public class AdvancedModuleSettings : Common.Config.Common.AdvancedModuleSettings
    {
        /// <summary>
        /// The stored key PeriodCheckMinuteFrequency differs from the property name, so the
        /// property can be renamed freely, but changing the key would stop saved values from
        /// mapping.
        /// </summary>
        [DataMember(Order = 11, Name = "PeriodCheckMinuteFrequency")]
        [JsonConfIntegerEditor(DefaultValue = 2, Label = "Periodic check frequency (in minutes)",
            HelpText = "Time frequency (in minutes) for periodic check of e-mail digests to create and e-mails to send. \nApplication restart is required in order for changes to this property to take effect.")]
        public int DigestCheckInMinutes { get; set; } = 2;
    }
}
