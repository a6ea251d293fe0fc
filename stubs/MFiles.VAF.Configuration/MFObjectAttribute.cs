// Stand-in for MFiles.VAF.Configuration's [MFObject] reference attribute, which Fenleno.ExtensionKit.Common ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>Object reference; ObjectType is the type of the object.</summary>
	public partial class MFObjectAttribute : MFIdentifierAttributeBase
	{
		public object ObjectType { get; set; }
	}
}
