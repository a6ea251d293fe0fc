/*
 * Holds a single data-contract setting, off by default, that controls whether the delivery
 * notification is saved as a file on the object.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
	[DataContract]
    public class DeliveryNotificationSettings
    {
		[DataMember(Order = 1, Name = "SaveAsFileToObject")]
		[JsonConfEditor(Label = "Save delivery notification file to object", DefaultValue = false, IsRequired = false, HelpText = "Saves delivery notification to object.")]
		public bool SaveAsFileToObject { get; set; } = false;
    }
}
