// Stand-in for more vault structure reference attributes of MFiles.VAF.Configuration ([MFClassGroup], [MFNamedACL],
// [MFObject], [MFUserGroup], [MFView]) that 026 ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>Class group reference.</summary>
	public partial class MFClassGroupAttribute : MFIdentifierAttributeBase { }

	/// <summary>Named access control list reference.</summary>
	public partial class MFNamedACLAttribute : MFIdentifierAttributeBase { }

	/// <summary>Object reference; ObjectType is the type of the object.</summary>
	public partial class MFObjectAttribute : MFIdentifierAttributeBase
	{
		public object ObjectType { get; set; }
	}

	/// <summary>User group reference.</summary>
	public partial class MFUserGroupAttribute : MFIdentifierAttributeBase { }

	/// <summary>View reference.</summary>
	public partial class MFViewAttribute : MFIdentifierAttributeBase { }
}
