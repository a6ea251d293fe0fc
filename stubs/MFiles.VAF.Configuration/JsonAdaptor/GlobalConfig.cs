// Stand-in for MFiles.VAF.Configuration.JsonAdaptor.GlobalConfig. The parts only name it in a using
// alias (007 VaultApplication.ModuleValidation.cs); no member is used, so it carries none.
namespace MFiles.VAF.Configuration.JsonAdaptor
{
	public partial class GlobalConfig
	{
	}
}
