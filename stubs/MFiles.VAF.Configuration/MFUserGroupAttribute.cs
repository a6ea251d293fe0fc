// Stand-in for MFiles.VAF.Configuration's [MFUserGroup] reference attribute, which Fenleno.ExtensionKit.Common ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>User group reference.</summary>
	public partial class MFUserGroupAttribute : MFIdentifierAttributeBase { }
}
