using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Delivery notification settings configuration class
    /// </summary>
    [DataContract]
    public class DeliveryNotificationSettings
    {
        /// <summary>
        /// Defaults to false, matching the editor default, so delivery notifications are not saved
        /// as files unless this is switched on.
        /// </summary>
        private bool _saveAsFileToObject;

        /// <summary>
        /// Whether to save notification as file to this object
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SaveAsFileToObject))]
        [JsonConfEditor(Label = "Save delivery notification file to object", DefaultValue = false, IsRequired = false, HelpText = "Saves delivery notification to object.")]
        public bool SaveAsFileToObject
        {
            get => _saveAsFileToObject;
            set => _saveAsFileToObject = value;
        }
    }
}
