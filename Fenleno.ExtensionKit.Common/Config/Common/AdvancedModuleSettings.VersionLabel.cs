// The module setting that Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule reads before labelling a changed
// object's version (ObjectHelpers.TrySetLabel).
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
	public partial class AdvancedModuleSettings
	{
		[DataMember(Order = 4, Name = "DisableVersionLabel")]
		[JsonConfEditor(Label = "Disable version label", IsRequired = false, DefaultValue = false,
			HelpText = "Whether to leave the version label off the versions the module makes.")]
		public bool DisableVersionLabel { get; set; }
	}
}
