/*
 * Holds e-mail delivery notification options as a serializable configuration contract. Its single
 * flag defaults to false, so nothing is saved to the object unless it is enabled.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    [DataContract]
    public class DeliveryNotificationSettings
	{
		[DataMember(Order = 1, Name = "SaveAsFileToObject")]
		[JsonConfEditor( Label = "Save delivery notification file to object", DefaultValue = false, IsRequired = false, HelpText = "Saves delivery notification to object.")]
		public bool SaveAsFileToObject { get; set; }
    }
}
