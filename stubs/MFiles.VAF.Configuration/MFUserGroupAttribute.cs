// Stand-in for MFiles.VAF.Configuration's [MFUserGroup] reference attribute, which 026 ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>User group reference.</summary>
	public partial class MFUserGroupAttribute : MFIdentifierAttributeBase { }
}
