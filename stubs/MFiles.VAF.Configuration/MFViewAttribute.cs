// Stand-in for MFiles.VAF.Configuration's [MFView] reference attribute, which Fenleno.ExtensionKit.Common ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>View reference.</summary>
	public partial class MFViewAttribute : MFIdentifierAttributeBase { }
}
