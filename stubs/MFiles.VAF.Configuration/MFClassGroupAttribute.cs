// Stand-in for MFiles.VAF.Configuration's [MFClassGroup] reference attribute, which Fenleno.ExtensionKit.Common ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>Class group reference.</summary>
	public partial class MFClassGroupAttribute : MFIdentifierAttributeBase { }
}
