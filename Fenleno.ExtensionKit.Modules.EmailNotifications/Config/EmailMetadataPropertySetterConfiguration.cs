using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Email.EmailProcessing;

namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Config
{
	/// <summary>
	/// Configuration definitions.
	/// </summary>
	[DataContract(IsReference = false)]
	public class EmailMetadataPropertySetterConfiguration : PropertySetter
	{
	
		/// <summary>
		/// Value from definition.
		/// </summary>
		[DataMember(Order = 2, Name = "ValueFrom", IsRequired = false)]
		[JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = EmailMetadataValueFrom.Static,
			HelpText = "Defines whether the property value is configured statically or extracted from the processed email.")]
		public EmailMetadataValueFrom ValueFrom { get; set; }

		/// <summary>
		/// A property value configuration container.
		/// </summary>
		[DataMember(Order = 13, Name = "Value")]
		[ValueSetter(Hidden = true,
			ShowWhen = ".parent._children{.key == 'ValueFrom' && .value == 'Static'}",
			AllowedModes = new[] { TypedValueSettingMode.Empty, TypedValueSettingMode.Expression, TypedValueSettingMode.Literal},
			IsRequired = false, 
			DefaultValue = null, 
			PropertyDefReferencePath = ".parent._children{.key == 'Property'}")]
		public override TypedValueSetter Value { get; set; } = new TypedValueSetter()
		{
			Mode = TypedValueSettingMode.Empty
		};
	}
}
