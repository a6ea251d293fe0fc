/*
 * Adds to the shared advanced module settings one serialized value: how many minutes pass between
 * periodic checks for e-mail digests to create and e-mails to send.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Advanced module settings class for Email module
    /// </summary>
    [DataContract]
    public class AdvancedModuleSettings : Fenleno.ExtensionKit.Common.Config.Common.AdvancedModuleSettings
    {
        /// <summary>
        /// Starts at 2, matching the editor default. The value is stored under the fixed key
        /// PeriodCheckMinuteFrequency, so renaming the property leaves saved configurations
        /// readable.
        /// </summary>
        private int _digestCheckInMinutes = 2;

        /// <summary>
        /// Gets or sets digest check frequency in minutes
        /// </summary>
        [DataMember(Order = 11, Name = "PeriodCheckMinuteFrequency")]
        [JsonConfIntegerEditor(DefaultValue = 2,
            Label = "Periodic check frequency (in minutes)",
            HelpText = "Time frequency (in minutes) for periodic check of e-mail digests to create and e-mails to send. \n" +
                       "Application restart is required in order for changes to this property to take effect.")]
        public int DigestCheckInMinutes
        {
            get => _digestCheckInMinutes;
            set => _digestCheckInMinutes = value;
        }
    }
}
