// Stand-in for MFiles.VAF.Configuration's [MFNamedACL] reference attribute, which Fenleno.ExtensionKit.Common ConfigHelpers tests configuration members for.
namespace MFiles.VAF.Configuration
{
	/// <summary>Named access control list reference.</summary>
	public partial class MFNamedACLAttribute : MFIdentifierAttributeBase { }
}
